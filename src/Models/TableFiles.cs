/*
 * Binds one table name to a list of file strings.
 */
using System.Collections.Generic;

namespace FileOnService.Models
{
    class TableFiles 
    {
        public string table { get; set; }
        public List<string> files { get; set; }
    }
}
