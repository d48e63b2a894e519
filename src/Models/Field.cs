/*
 * Names a field and a subfield together with an integer position.
 */
namespace FileOnService.Models
{
    class Field
    {
        public string field { get; set; }
        public string subfield { get; set; }
        public int position { get; set; }

        public Field(string field, string subfield, int position)
        {
            this.field = field;
            this.subfield = subfield;
            this.position = position;
        }
        /// <summary>
        /// The parameterless form leaves both strings null and position at 0.
        /// </summary>
        public Field() { }
    }
}
