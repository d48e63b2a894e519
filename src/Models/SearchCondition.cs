namespace FileOnService.Models
{
    /// <summary>
    /// Query of one page of a table; JoinWithWhat turns the properties, in this order, into the
    /// query string.
    /// </summary>
    class SearchCondition
    {
        public string table { get; set; }
        public string where { get; set; }
        public int page { get; set; }
        public int size { get; set; }
        public string dir { get; set; }
        public string sort { get; set; }
    }
}
