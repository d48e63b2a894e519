/*
 * Request body holding a list of file names and one table name.
 */
using System.Collections.Generic;

namespace FileOnService.Models
{
    class SearchByFilenamePostData
    {
        public List<string> fileNameList { get; set; }
        public string table { get; set; }
    }
}
