/*
 * Paged result holding a total, one page of entries, page index and size, a sort key and
 * direction, and a message of any type.
 */
using System;
using System.Collections.Generic;

namespace FileOnService.Models
{
    class SearchResult
    {
        public int total { get; set; }
        /// <summary>
        /// Refers to the nested List class below, not the generic collection, so each entry carries
        /// an id and a source_json.
        /// </summary>
        public List[] list { get; set; }
        public int page { get; set; }
        public int size { get; set; }
        public string sort { get; set; }
        public string dir { get; set; }
        public Object message { get; set; }
        public class List
        {
            public int id
            {
                get;set;
            }
            public source_json source_json
            {
                get; set;
            }
        }
        /// <summary>
        /// Nested shape with only two hashes, separate from the top-level Source_json class.
        /// </summary>
        public class source_json
        {
            public string source_md5 { get; set; }
            public string file_md5 { get; set; }
        }
    }
}
