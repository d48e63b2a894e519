/*
 * Describes where a file came from: names, type, local and remote paths, domain, organization, two
 * hashes and a size.
 */
namespace FileOnService.Models
{
    class Source_json
    {
        public string source { get; set; }
        public string file_md5 { get; set; }
        public string ref_page { get; set; }
        public string file_name { get; set; }
        public string file_type { get; set; }
        public string local_path { get; set; }
        public string ref_domain { get; set; }
        public string source_md5 { get; set; }
        public string remote_path { get; set; }
        public string organization { get; set; }
        public int file_size { get; set; }

        /// <summary>
        /// JsonIgnore keeps urlforpublish and file_origin_name out of Newtonsoft.Json output and
        /// leaves them unset when JSON is read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string urlforpublish { get; set; }
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string file_origin_name { get; set; }
    }
}
