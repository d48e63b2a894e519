/*
 * Flat record that combines a table name, a row id, a hash, names, a path, a size, counts, a
 * status and a timestamp.
 */
using System;

namespace FileOnService.Models
{
    class Mixture
    {
        public string table { get; set; }
        public int id { get; set; }
        public string file_md5 { get; set; }
        public string full_name { get; set; }
        public string remote_path { get; set; }
        public int file_size { get; set; }
        public int words { get; set; }
        public int pages { get; set; }
        public int dl_status { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime cb_time { get; set; }
    }
}
