/*
 * Row holding an id and string columns; the *_json members hold raw text, not typed objects, so
 * any parsing happens elsewhere.
 */
namespace FileOnService.Models
{
    class SearchByFilenameResult
    {
        public int id { get; set; }
        public string gui { get; set; }
        public string doc_type { get; set; }
        public string db_json { get; set; }
        public string series_json { get; set; }
        public string source_json { get; set; }
        public string evaluation_json { get; set; }
        public string process_json { get; set; }
        public string elog_json { get; set; }
    }
}
