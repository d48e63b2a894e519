/*
 * Holds a hash string, a flag saying whether it exists, and a message.
 */
namespace FileOnService.Models
{
    class DistinctFile_md5
    {
        public string Md5 {
            get;set;
        }
        public bool Exist {
            get;set;
        }
        public string Msg {
            get;set;
        }
    }
}
