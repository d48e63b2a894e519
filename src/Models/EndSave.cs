/*
 * Groups a name and password, a list of remote address strings, and a target file name in one
 * object.
 */
using System.Collections.Generic;

namespace FileOnService.Models
{
    class EndSave
    {
        public string name { get; set; }
        public string password { get; set; }
        public List<string> remoteIpList { get; set; }
        public string FileToName { get; set; }
    }
}
