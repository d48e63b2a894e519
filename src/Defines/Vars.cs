/*
 * Process-wide static settings and shared state: endpoint fragments, host choices, remote share
 * details, progress counters, the logged-in user, the last saved record and the list of table
 * fields. The endpoint strings begin with a colon and a port, so each one only forms a full
 * address once a host is put in front of it.
 */
using FileOnService.Models;
using System.Collections.Generic;
using System.Threading;

namespace FileOnService.Defines
{
    class Vars
    {
        //找文件地址
        public static string searchByFilenameUrl = ":8905/storm/filenamesearch";
        //全表
        public static string allTableUrl = ":8905/m/storm/all";

        //更新
        public static string updateUrl = ":8905/storm/update";

        //内网ip
        public static string inUrl = "http://192.168.1.141";
        //外网ip
        public static string outUrl = "http://203.0.113.80";
        public static string testInOutUrl = ":8905/storm/text";
        /// <summary>
        /// Starts empty, so until it is assigned, joining it with an endpoint fragment gives only a
        /// port and path, such as ':8905/storm/update'.
        /// </summary>
        public static string baseUrl = string.Empty;
        /// <summary>
        /// Ends in '?', so query parameters can follow it directly.
        /// </summary>
        public static string whereUrl = ":8905/storm/where?";
        //新增一个文件的md5
        public static string addFile_md5Url = ":8102/v1/md5/add/";
        //查询一个md5是否处于文重
        public static string file_md5DistinctUrl = ":8102/v1/md5/";

        //id
        public static string clientId = "<client-id>";
        //默认ip
        public static string defaultRemoteIp = "192.168.1.105";
        //ip群组
        public static List<string> remoteIpList = new List<string>() { "192.168.1.105","192.168.1.103" };
        //盘符
        public static string remoteRootDiretory = null;
        public static int hasDongNum = 0;
        //已完成
        public static int DoneFileNum = 0;
        //登陆网站
        public static string logUrl = "http://203.0.113.155:8307";
        //已登陆User
        public static User user = null;
        //最后记录
        public static EndSave endsave = new EndSave();
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory.
        /// </summary>
        public static string endSavePath = "endsave.txt";
        public static KeyValuePair<string,string> remoteNamePwdKV=new KeyValuePair<string, string>("<remote-user>","<remote-password>");
        /// <summary>
        /// Each entry pairs a JSON column with a key inside it, and all seven pass -1 as the third
        /// argument. The names are constants, so they already hold their values here even though
        /// they are declared further down.
        /// </summary>
        public static List<Field> fieldsList = new List<Field>() 
        {
            new Field(Vars.process_jsonStr,Vars.dl_statusStr,-1),
            new Field(Vars.source_jsonStr,Vars.local_pathStr,-1),
            new Field(Vars.source_jsonStr,Vars.file_md5Str,-1),
            new Field(Vars.source_jsonStr,Vars.file_sizeStr,-1),
            new Field(Vars.evaluation_jsonStr,Vars.pagesStr,-1),
            new Field(Vars.evaluation_jsonStr,Vars.wordsStr,-1),
           new Field(Vars.source_jsonStr,Vars.remote_pathStr,-1),
        };
        static public List<string> tableList = new List<string>();
        static public List<Thread> UserThreadList = new List<Thread>();

        /// <summary>
        /// Null until assigned, so it must be created before use.
        /// </summary>
        public static System.Timers.Timer time = null;
        /// <summary>
        /// Shared by the scan and the threads in UserThreadList; each use locks it.
        /// </summary>
        public static Dictionary<string, string> filenameDic = new Dictionary<string, string>();

        /// <summary>
        /// Names ending in _json are the outer columns and the rest are keys inside them, paired as
        /// in fieldsList.
        /// </summary>
        public const string source_jsonStr = "source_json";
        public const string file_sizeStr = "file_size";
        public const string file_md5Str = "file_md5";
        public const string local_pathStr = "local_path";
        public const string pagesStr = "pages";
        public const string evaluation_jsonStr = "evaluation_json";
        public const string wordsStr = "words";
        public const string process_jsonStr = "process_json";
        public const string dl_statusStr = "dl_status";
        public const string remote_pathStr = "remote_path";
    }
}
