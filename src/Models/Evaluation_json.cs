/*
 * Carries two counts, pages and words, both 0 until assigned.
 */
namespace FileOnService.Models
{
    class Evaluation_json
    {
        public int pages { get; set; }
        public int words { get; set; }
    }
}
