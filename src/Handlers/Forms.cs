/*
 * Scans local folders for PDF files and matches them by file name to database records fetched over
 * HTTP. It then moves, verifies or sets aside each file and updates its status fields. SetInOutUrl
 * must run first, because it sets Vars.baseUrl, which every later request builds on. GetFilesEvery
 * maps dated sub-folders to existing rec_cb_ tables and collects their PDFs through GetFile, which
 * claims each path in the shared Vars.filenameDic. Do then runs once per table on its own thread:
 * it batches the files, posts name lookups, checks each file's MD5, moves good files to the remote
 * share and posts JSON updates. Progress and errors are reported only through the three static
 * callbacks.
 */
using FileOnService.Defines;
using FileOnService.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FileOnService.Handlers
{
    /// <summary>
    /// Has only static members; its shared state lives in Vars and in the callback fields, so calls
    /// from several table threads touch the same data.
    /// </summary>
    class Forms
    {
        /// <summary>
        /// Receives error and status text, including the end message once Vars.UserThreadList is
        /// empty. Do invokes it from worker threads, so a handler that touches WinForms controls
        /// has to marshal to the UI thread.
        /// </summary>
        public static Action<string> ShowErrorCallback;
        /// <summary>
        /// Receives the bare file name of each matched record just before its MD5 is checked.
        /// </summary>
        public static Action<string> ShowDoingCallback;
        /// <summary>
        /// Receives the running total from Vars.hasDongNum after each record of a lookup result is
        /// handled, whatever its outcome.
        /// </summary>
        public static Action<int> ShowHasDoneCallback;
        /// <summary>
        /// Probes the inner address first and tries the outer one only if the first does not answer
        /// with exactly the text yes. GetResult returns an empty string on any failure, so a probe
        /// that times out after up to 12 seconds falls through to the next. When neither address
        /// answers, Vars.baseUrl is left as it was.
        /// </summary>
        public static void SetInOutUrl(ToolStripLabel lb)
        {
            var strIn = GetResult(Vars.inUrl + Vars.testInOutUrl);
            if (strIn == "yes") { Vars.baseUrl = Vars.inUrl; lb.Text = "内网"; }
            else
            {
                string _outStr = GetResult(Vars.outUrl + Vars.testInOutUrl);
                if (_outStr == "yes") { Vars.baseUrl = Vars.outUrl; lb.Text = "外网"; }
                else lb.Text = "内外网不能用";
            }
        }

        /// <summary>
        /// Sends a GET and returns the body decoded as UTF-8. Every exception, whether from a
        /// malformed URL, a non-success status or a timeout, is swallowed and yields an empty
        /// string, so callers cannot tell a failure from an empty body.
        /// </summary>
        public static string GetResult(string url)
        {
            string str = string.Empty;
            try
            {
                Uri httpUrl = new Uri(url);
                var req = WebRequest.Create(httpUrl) as HttpWebRequest;
                // The timeout is in milliseconds, so 12000 gives 12 seconds.
                req.Timeout = 12000;
                req.Method = "get";
                using (HttpWebResponse resptext = req.GetResponse() as HttpWebResponse)
                {
                    Stream streamCt = resptext.GetResponseStream();
                    StreamReader streamReader = new StreamReader(streamCt, System.Text.Encoding.UTF8);
                    str = streamReader.ReadToEnd();
                }
            }
            catch { }
            return str;
        }
        /// <summary>
        /// Posts the string as a UTF-8 JSON body and returns the response text. If the body cannot
        /// be written, the method returns an empty string. If reading the response fails, it
        /// returns the exception message instead, which callers compare with their expected success
        /// text and report as the reason.
        /// </summary>
        public static string PostResult(string postdata, string url)
        {
            string responseStr = string.Empty;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(postdata);
            // ContentLength is a byte count, not a character count: a two-character Chinese string
            // encodes to six UTF-8 bytes.
            httpWebRequest.ContentLength = buffer.Length;
            try
            {

                using (Stream reqst = httpWebRequest.GetRequestStream())
                {
                    reqst.Write(buffer, 0, buffer.Length);
                    reqst.Close();
                }
            }
            catch { return ""; }
            try
            {
                try
                {
                    HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                    Stream resStream = response.GetResponseStream();
                    using (StreamReader resSr = new StreamReader(resStream, System.Text.Encoding.UTF8))
                    {
                        responseStr = resSr.ReadToEnd();
                        resSr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // The message becomes the returned result, so an HTTP error status reaches
                    // callers as exception text rather than as the server body.
                    responseStr = ex.Message;
                }
            }
            catch (WebException e)
            {
                var res = (HttpWebResponse)e.Response;
                StreamReader reader = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8, false);
                responseStr = reader.ReadToEnd();
                reader.Close();
            }
            return responseStr;
        }   

        /// <summary>
        /// Fills the combo box with the rec_cb_ tables the current user may see. A user whose role
        /// value is at least 1 &lt;&lt; 22 (4194304) gets all of them; other users get only names
        /// starting with rec_cb_ plus their shortName and an underscore. Afterwards the table for
        /// the current yyMM is preselected; for shortName ab that name is rec_cb_ab_ followed by
        /// the two-digit year and month.
        /// </summary>
        public static void BindAllTables(ComboBox cb)
        {
             cb.Items.Clear();
            var _tableList = GetAllUserTables(Vars.baseUrl+ Vars.allTableUrl);
            _tableList.ForEach(a => {
                if (a.StartsWith("rec_cb_")) {
                    if (Vars.user.role >= 1 << 22) {
                        cb.Items.Add( a);
                    }
                    else {
                        if (a.StartsWith("rec_cb_" + Vars.user.shortName + "_")) {
                          cb.Items.Add(a);
                        }
                    }                                                         
                 }
             });
            // If no item has that name, nothing is selected, because Clear has already dropped the
            // earlier selection.
            foreach (var a in cb.Items)
            {
                if (a.ToString() == "rec_cb_" + Vars.user.shortName + "_" + DateTime.Now.ToString("yyMM"))
                    cb.SelectedItem = a;
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the GET fails or the body is not a JSON array of
        /// Table, because JsonToListT then yields null.
        /// </summary>
        public static List<string> GetAllUserTables(string url) //获取所有“rec_cb_”的表
        {
            List <string> _tableListExits = new List<string>();

            string _tableList = GetResult(url);
            var t = JsonToListT<Table>(_tableList);
            if (t != null)
                t.ForEach(x => { if (x.table_name.StartsWith("rec_cb_")) _tableListExits.Add(x.table_name); });
            return _tableListExits;
        }
        /// <summary>
        /// Returns null when parsing throws, after writing the message to the console. It also
        /// returns null when Newtonsoft.Json itself yields null, as it does for an empty string, so
        /// callers have to check for null.
        /// </summary>
        public static List<T> JsonToListT<T>(string jsonStr) where T : class
        {
            List<T> listRi = null;
            try
            {
                listRi = JsonConvert.DeserializeObject<List<T>>(jsonStr);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return listRi;
        }
        /// <summary>
        /// Same contract as JsonToListT for a single object, except that parse errors are dropped
        /// without any output.
        /// </summary>
        public static T JsonToSingleT<T>(string jsonStr) where T : class
        {
            T tr = null;
            try
            {
                tr = JsonConvert.DeserializeObject<T>(jsonStr);
            }
            catch { }
            return tr;
        }
        /// <summary>
        /// Clears the text box when the dialog is cancelled, so an earlier choice is lost rather
        /// than kept.
        /// </summary>
        public static void SelectFolder(TextBox tb, FolderBrowserDialog fbd)
        {
            if (DialogResult.OK == fbd.ShowDialog())
                tb.Text = fbd.SelectedPath;
            else
                tb.Text = "";
        }
        /// <summary>
        /// 修改数据库
        /// </summary>
        private static void UpdateField(string subfield, object value, int id, string table, List<Field> mfList, string url, string trueStr, ref StringBuilder sbError)
        {
            // Resolves the sub-field to its field and position through mfList and posts one
            // single-id update. If the sub-field is not in mfList, nothing is sent and nothing is
            // appended, so callers that only check sbError see no failure.
            var updateField = GetUpdateFieldBySubField(subfield, id, table, value, mfList);
            if (updateField != null)
            {
                var q = AlterData(updateField, url);
                 ShowResult(updateField, q, trueStr, ref sbError);
            }          
        }
        /// <summary>
        /// Appends a failure line only when the server reply differs from trueStr. Callers pass []
        /// as the success reply, so the empty reply of a failed post counts as a failure. The line
        /// names ids[0], which fits the single-id updates built by GetUpdateFieldBySubField.
        /// </summary>
        private static void ShowResult(UpdateField mu, string result, string trueStr, ref StringBuilder sb)
        {
            if (result != trueStr)
                sb.AppendLine($"{mu.table}表中，id为{mu.ids[0]}的数据，{mu.field}下的{mu.subField}修改失败,原因：{result}");
        }
        /// <summary>
        /// Returns null when no Field in mfList has the given subfield; if several share it, the
        /// first match wins.
        /// </summary>
        private static UpdateField GetUpdateFieldBySubField(string subField, int id, string table, object value, List<Field> mfList)
        {
            UpdateField mu = null;
            var mf = mfList.FirstOrDefault(x => x.subfield == subField);
            if (mf != null)
            {
                mu = new UpdateField()
                {
                    field = mf.field,
                    ids = new List<int>() { id },
                    pos = mf.position,
                    subField = mf.subfield,
                    table = table,
                    val = value
                };
            }
            return mu;
        }
        /// <summary>
        /// Serialises the update as JSON and posts it; a null update skips the request and returns
        /// an empty string.
        /// </summary>
        private static string AlterData(UpdateField mu, string url)
        {
            string strResult = string.Empty;
            if (mu != null)
            {
                string datas = JsonConvert.SerializeObject(mu);
                strResult = PostResult(datas, url);
            }
            return strResult;
        }
        /// <summary>
        /// Splits the list into consecutive chunks of perInt items, the last one possibly shorter.
        /// For 7 items and perInt 3, j runs 3, 6 and 9, giving chunks of items 0-2, 3-5 and 6. An
        /// empty list gives no chunks. For a non-empty list perInt must be positive, since zero or
        /// less never ends the loop.
        /// </summary>
        public static List<List<T>> SeperateList<T>(List<T> tList, int perInt)
        {
            List<List<T>> listRrs = new List<List<T>>();
            int j = perInt;
            for (int i = 0; i < tList.Count; i = i + perInt)
            {
                // Take(j).Skip(i) walks the list again from the start for each chunk, so the cost
                // grows with the chunk count.
                List<T> listRr = tList.Take(j).Skip(i).ToList();
                j = j + perInt;
                listRrs.Add(listRr);
            }
            return listRrs;
        }
        /// <summary>
        /// Returns the MD5 of the file's bytes as 32 lowercase hex digits, or an empty string when
        /// the file is missing or cannot be read. The stream is opened with FileShare.ReadWrite, so
        /// a file that another process holds open for writing can still be hashed.
        /// </summary>
        public static string GetFileMD5(string path)
        {
            StringBuilder pmd5 = new StringBuilder();
            if (File.Exists(path))
            {
                try
                {
                    FileStream get_file = new FileStream(path, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                    System.Security.Cryptography.MD5 get_md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] hash_byte = get_md5.ComputeHash(get_file);
                    get_file.Close();

                    for (int i = 0; i < hash_byte.Length; i++)
                    {
                        // x2 pads each byte to two digits, so 0x0A becomes 0a and the string keeps
                        // a fixed length. A hash whose first byte is below 0x10 therefore starts
                        // with 0, which is the case DistinctFile_md5Exist retries without that
                        // digit.
                        pmd5.Append(hash_byte[i].ToString("x2"));
                    }
                    return pmd5.ToString();
                }
                catch { }

            }
            return pmd5.ToString();
        }
        /// <summary>
        /// Requests one page of a table sorted by id in ascending order; the condition 1=1 excludes
        /// no row. Parameters come from JoinWithWhat and are appended straight to url, giving pairs
        /// such as table=t&amp;where=1=1&amp;page=1. The result is null if the reply does not
        /// parse.
        /// </summary>
        public static SearchResult GetSearchResult(string table, string url, int page, int size)
        {
            SearchCondition sc = new SearchCondition()
            {
                table = table,
                where = "1=1",
                page = page,
                size = size,
                dir = "asc",
                sort = "id"
            };
            string join = JoinWithWhat(sc, "=", "&");
            string strUrl = url + join;
            string returnStr = GetResult(strUrl);
            SearchResult sr = JsonToSingleT<SearchResult>(returnStr);
            return sr;
        }
        /// <summary>
        /// Builds a name, inner separator, value triple for every public instance property and
        /// joins them with the outer separator; null values are written as nothing. With = and
        /// &amp;, an object with a = 1 and b = null gives a=1&amp;b=. Pairs follow the order that
        /// reflection returns the properties in.
        /// </summary>
        public static string JoinWithWhat(object ob, string joinWithIn, string joinWithOut)//用一个连接符将对象的属性和属性值链接
        {
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] properties = ob.GetType().GetProperties();
            List<string> joinWithString = new List<string>();
            foreach (PropertyInfo p in properties)
            {
                var a = p.GetValue(ob);
                string t2 = a == null ? "" : a.ToString();
                joinWithString.Add($"{p.Name}{joinWithIn}{t2}");
            }
            sb.Append(String.Join(joinWithOut, joinWithString));
            return sb.ToString();
        }       
        /// <summary>
        /// Collects .pdf files, compared by extension without regard to case, in the folder and all
        /// its sub-folders, skipping any path already in Vars.filenameDic. A missing folder gives
        /// an empty list.
        /// </summary>
        public static List<string> GetFile(string diretoryPath) //获取文件夹及子文件下的所有文件
        {
            List<string> _FilenameListAll = new List<string>();
            if (Directory.Exists(diretoryPath))
            {
                foreach (string itemF in Directory.GetFiles(diretoryPath))
                {
                    if (Path.GetExtension(itemF).ToLower() == ".pdf")
                    {
                        // The check and the add happen under one lock, so two threads scanning
                        // overlapping folders cannot both claim a file. Do takes the same lock to
                        // release entries, and until then later scans skip the path.
                        lock (Vars.filenameDic)
                        if (!Vars.filenameDic.ContainsKey(itemF)) //同一个线程会重复循环
                        {
                            _FilenameListAll.Add(itemF);
                            Vars.filenameDic.Add(itemF,null);
                        }
                    }
                }
                // Results from a sub-folder were already registered in their own call, so they are
                // appended without checking again.
                foreach (var itemD in Directory.GetDirectories(diretoryPath)) //递归读取每一个文件夹
                {
                    var _FilenameArr = GetFile(itemD);
                    if (_FilenameArr != null && _FilenameArr.Count > 0)
                        _FilenameListAll.AddRange(_FilenameArr);
                }
            }
            return _FilenameListAll;
        }

        /// <summary>
        /// Hashes each listed file and gathers the ids whose local MD5 differs from the stored
        /// file_md5, including files GetFileMD5 could not read. All those ids go into one update
        /// posted to url with the given value. If the reply differs from trueStr, resu is set to a
        /// message listing the affected paths; otherwise resu is left unchanged. Nothing is posted
        /// if every hash matches or the sub-field is not in Vars.fieldsList.
        /// </summary>
        public static void ComnpareFilemd5(List<Mixture> mmList, string table, string subfiled, object value, string trueStr, string url, ref string resu)
        {
            List<int> ids = new List<int>();
            mmList.ForEach (x => {
                var local_md5 = GetFileMD5(x.full_name);
                var db_md5 = x.file_md5;
                if (local_md5 != db_md5) ids.Add(x.id);
            });
            if (ids.Count == 0) return;
            var mf = Vars.fieldsList.FirstOrDefault(y => y.subfield == subfiled);
            if (mf != null)
            {
                UpdateField mu = new UpdateField()
                {
                    ids = ids,
                    field = mf.field,
                    pos = mf.position,
                    subField = mf.subfield,
                    table = table,
                    val = value
                };
                string datas = JsonConvert.SerializeObject(mu);
                string strResult = PostResult(datas, url);
                if (strResult != trueStr)
                {
                    List<string> errorNameList = new List<string>();
                    ids.ForEach(n =>
                    {
                        var mix = mmList.FirstOrDefault(m => m.id == n);
                        if (mix != null)
                            errorNameList.Add(mix.full_name);

                    });
                   resu = $"共{ids.Count}个：\r\n路径为{string.Join(",", errorNameList)}的文件修改问di_status=0失败";
                }
            }


        
        }

        /// <summary>
        /// Posts the table name and a batch of bare file names, then parses the reply as a list.
        /// Returns null when the post fails or the reply is not such a list; Do treats that as a
        /// failed lookup for the whole batch.
        /// </summary>
        public static List<SearchByFilenameResult> GetSearchResultByFilename(SearchByFilenamePostData sf) //通过文件名获取数据库数据
        {
            string datas = JsonConvert.SerializeObject(sf);
            var strSbff = PostResult(datas, Vars.baseUrl + Vars.searchByFilenameUrl);
            var sbff = JsonToListT<SearchByFilenameResult>(strSbff);
            return sbff;
        }

        /// <summary>
        /// Walks two levels below diretoryName: first-level folders whose names are keys of
        /// diretoryToTableDic, then their sub-folders whose names match
        /// RegexMatch.regexSeekerfiles. The match's date group, combined with the mapped value,
        /// forms the table name; mapped value ab and date 2403 give rec_cb_ab_2403. Only names
        /// already in Vars.tableList produce a TableFiles entry. Entries go into tfList, which is
        /// created if null. The return value is an error text only when the root folder is missing;
        /// otherwise it is empty.
        /// </summary>
        public static string GetFilesEvery(string diretoryName, Dictionary<string, string> diretoryToTableDic, ref List<TableFiles> tfList) //获取指定文件列表下的文件
        {
            if (tfList==null) tfList = new List<TableFiles>();     
            string strError = string.Empty;
            if (Directory.Exists(diretoryName))
            {
                List<string> diretoryLocal1 = Directory.GetDirectories(diretoryName).ToList(); //本地的文件夹
                foreach (var kv in diretoryToTableDic)
                {     
                    // Compares the last path segment with an ordinary string equality, so the case
                    // of the folder name must match the key.
                    string  diretoryLocalMatch = diretoryLocal1.FirstOrDefault(x => Path.GetFileName(x) == kv.Key);
                    if (!string.IsNullOrEmpty(diretoryLocalMatch))
                    {
                        string diretoryInsertRoot = kv.Value;
                        List<string> diretoryLocal2 = Directory.GetDirectories(diretoryLocalMatch).ToList(); //本文件夹下的文件夹                   
                        foreach (string d in diretoryLocal2)
                        {
                            var _currentDiretroyName = Path.GetFileName(d);
                            if (RegexMatch.regexSeekerfiles.IsMatch(_currentDiretroyName))
                            {
                                var _date = RegexMatch.regexSeekerfiles.Match(_currentDiretroyName).Groups["date"].Value;
                                var tableName = $@"rec_cb_{diretoryInsertRoot}_{_date}";
                                if (Vars.tableList.Contains(tableName))
                                {
                                    // GetFile claims these paths in Vars.filenameDic here, and
                                    // they stay claimed until Do releases them.
                                    List<string> filesNameAll = GetFile(d);
                                    TableFiles tf = new TableFiles()
                                    {
                                        table = tableName,
                                        files = filesNameAll
                                    };
                                    tfList.Add(tf);                                   
                                }
                            }
                        }
                    }
                }
            }
            else strError = "不存在文件夹" + diretoryName;
            return strError;
        }
        /// <summary>
        /// Like GetUpdateFieldBySubField, but takes many ids at once and looks the sub-field up in
        /// Vars.fieldsList. Returns null when that list lacks the sub-field, which IsUpdateDone
        /// then reports as not done.
        /// </summary>
        private static UpdateField GetUpdateFieldInstance(string table, List<int> ids, string subfield, object value)
        {
            UpdateField mu = null;
            var mf = Vars.fieldsList.FirstOrDefault(x => x.subfield == subfield);
            if (mf !=null)
            {
                mu = new UpdateField();
                mu.table = table;
                mu.ids = ids;
                mu.field = mf.field;
                mu.subField = mf.subfield;
                mu.val = value;
                mu.pos = mf.position;                   
            }
            return mu;
        }
       /// <summary>
       /// Entry point of one table's thread; its object parameter matches ParameterizedThreadStart.
       /// It returns at once if the argument is not a TableNumWrong. Files are handled in batches
       /// of numOnetime: each batch is looked up by name, every matched record is checked, and
       /// unmatched or duplicate files are then moved aside. After the batch loop, the thread
       /// removes itself from Vars.UserThreadList and reports the end of the run if the list is
       /// then empty.
       /// </summary>
       public static void Do(object tableNumWrong)
        {
            var AllArr = tableNumWrong as TableNumWrong;
            if (AllArr == null) return;
            try
            {               
                var tableFiles = AllArr.tf;
                var numOnetime = AllArr.numOnetime;
               var  pathWrongDiretory = AllArr.pathWrongDiretory;
                var myThread = AllArr.myThread;
                var currentTableName = tableFiles.table;
                var currentFilepathList = tableFiles.files;
                // With no files there is nothing to batch, so only the message is sent.
                if (currentFilepathList == null || currentFilepathList.Count == 0)
                {
                    ShowErrorCallback?.Invoke($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ")}:{currentTableName}文件夹没有要处理的文件！");
                    return;
                }
                // For 250 paths and numOnetime 100 this gives batches of 100, 100 and 50, handled
                // in order on this thread.
                var perNumList = SeperateList<string>(currentFilepathList, numOnetime);
               StringBuilder errorSb =new StringBuilder();
                perNumList.ForEach(x =>
                {
                    // An exception in one batch is reported through ShowErrorCallback, and the
                    // loop moves on to the next batch.
                    try
                    {
                        List<string> nameList = new List<string>();
                        // Only bare names are sent to the server; GetMixtue later maps records
                        // back to the full paths in x by name.
                        x.ForEach(z => nameList.Add(Path.GetFileName(z)));
                        SearchByFilenamePostData sf = new SearchByFilenamePostData()
                        {
                            table = currentTableName,
                            fileNameList = nameList
                        };
                        //此处查询数据库
                        var searchbyFile = GetSearchResultByFilename(sf);
                        List<Mixture> mixList = new List<Mixture>();
                        List<string> file_md5ExistList = new List<string>();

                        // A null or empty reply counts as a failed lookup for the whole batch.
                        if (searchbyFile != null && searchbyFile.Count > 0)
                        {
                            List<int> Idfile_md5ErrorList = new List<int>();
                            searchbyFile.ForEach(y =>
                            {
                                // mix is null only when none of the three JSON columns parse. Its
                                // full_name is null when no file in this batch carries the
                                // record's file_name.
                                Mixture mix = GetMixtue(currentTableName, y.id, y.source_json, y.evaluation_json, y.process_json, x);
                                if (mix != null)
                                {
                                    ShowDoingCallback?.Invoke(Path.GetFileName(mix.full_name));                           
                                    mixList.Add(mix);
                                    string localMd5 = GetFileMD5(mix.full_name);
                                   // Only a file whose bytes still hash to the stored file_md5
                                   // goes on. On a mismatch the id is kept and set to dl_status 0
                                   // after the batch.
                                   if (localMd5== mix.file_md5)
                                    {
                                        string file_md5Jd = string.Empty;
                                        // Three outcomes: false means no registered copy, true
                                        // means a duplicate, and null means the reply did not
                                        // parse, with the raw reply in file_md5Jd.
                                        var fileMd5IsExist = DistinctFile_md5Exist( mix.file_md5, Vars.baseUrl + Vars.file_md5DistinctUrl, out file_md5Jd);
                                        if (fileMd5IsExist == false)
                                        {                                            
                                            if (!string.IsNullOrEmpty(mix.remote_path))  //判断remote_path是否有值
                                            {
                                                string moveError2 = string.Empty;
                                                // This overload moves full_name to remote_path,
                                                // which GetMixtue rebuilt under
                                                // Vars.remoteRootDiretory.
                                                bool IsMoveOk = MoveFile(mix, Vars.remoteRootDiretory, out moveError2);
                                                if (IsMoveOk) //移动文件
                                                {
                                                    //在数据库的“file_md5”中，新增file_md5
                                                    var strResult = GetResult(Vars.baseUrl + Vars.addFile_md5Url + mix.file_md5);
                                                    // The add call counts as successful only when the
                                                    // reply is exactly the text null. Anything else,
                                                    // including the empty string from a failed GET, is
                                                    // reported.
                                                    if (strResult != "null")  
                                                        errorSb.AppendLine($"把文件{mix.full_name}的file_md5添加到数据库中失败！原因：{strResult}");
                                                    StringBuilder sbFmd5 = new StringBuilder();
                                                    // Each of these updates treats the reply [] as
                                                    // success.
                                                    UpdateField(Vars.remote_pathStr, mix.remote_path, mix.id, mix.table, Vars.fieldsList, Vars.baseUrl + Vars.updateUrl, "[]", ref sbFmd5);
                                                    if (!string.IsNullOrEmpty(sbFmd5.ToString()))
                                                        errorSb.AppendLine(sbFmd5.ToString());
                                                    //获取顿数、总字数、pdf文件大小
                                                    string setPdfError = string.Empty;
                                                    // SetPdf reads the moved copy at remote_path and
                                                    // fills pages, words and file_size only when all
                                                    // three are still zero in the record.
                                                    SetPdf(mix, new List<string> { Vars.pagesStr, Vars.wordsStr, Vars.file_sizeStr }, out setPdfError);
                                                    if (!string.IsNullOrEmpty(setPdfError.Trim()))
                                                        errorSb.AppendLine(setPdfError);

                                                    StringBuilder update16Error = new StringBuilder();
                                                    // dl_status 16 is set after the move and the field
                                                    // updates. It runs even when those updates failed;
                                                    // their errors are only reported.
                                                    UpdateField(Vars.dl_statusStr, 16, mix.id, mix.table, Vars.fieldsList, Vars.baseUrl + Vars.updateUrl, "[]", ref update16Error);
                                                    if (!string.IsNullOrEmpty(update16Error.ToString().Trim()))
                                                        errorSb.AppendLine(update16Error.ToString());
                                                }
                                                else
                                                {
                                                    errorSb.AppendLine(moveError2);
                                                }
                                            }
                                            else
                                                errorSb.AppendLine($"文件{mix.remote_path}的remote_path  is null");
                                        }
                                        else if (fileMd5IsExist == true)
                                        {
                                            // The path is kept so that MoveWrongFile moves the
                                            // duplicate into repeatwrong after the batch.
                                            file_md5ExistList.Add(mix.full_name);
                                            errorSb.AppendLine($"file_md5排重：文件{mix.full_name}的file_md5已存在。{file_md5Jd}");
                                        }
                                        else
                                        {
                                            errorSb.AppendLine($"file_md5排重：文件{mix.full_name}的file_md5因网络原因返回了错误的数据:{file_md5Jd}");                                   
                                        }
                                    }
                                    else
                                    {                                       
                                        // Only the id is kept; these ids are updated together once
                                        // all records of the batch are handled.
                                        Idfile_md5ErrorList.Add(mix.id);
                                   
                                    }
                                }
                                // Releases the path from filenameDic so a later scan can pick the
                                // file up again. Files never matched to a record stay in the
                                // dictionary until MoveWrongFile moves them; a record matched to no
                                // file has a null full_name and no entry.
                                lock (Vars.filenameDic)
                                if (mix != null && mix.full_name != null && Vars.filenameDic.Keys.Contains(mix.full_name)) Vars.filenameDic.Remove(mix.full_name);
                                // hasDongNum counts the records done by all table threads.
                                var hasDone = Interlocked.Increment(ref Vars.hasDongNum);
                                ShowHasDoneCallback?.Invoke(hasDone);
                            });
                            // One update sets dl_status 0 for all mismatched ids.
                            // DoDl_status0Error then moves those files aside whatever the outcome
                            // and words its message by that outcome.
                            if (Idfile_md5ErrorList.Count > 0)
                            {                            
                                var up= GetUpdateFieldInstance(currentTableName, Idfile_md5ErrorList, Vars.dl_statusStr, 0);
                                 var isUpdateDone= IsUpdateDone(up, "[]", Vars.baseUrl + Vars.updateUrl);
                                errorSb.AppendLine(DoDl_status0Error(Idfile_md5ErrorList, mixList, pathWrongDiretory,isUpdateDone));
                            }
                        }
                        else
                        {
                            string issueName = $"通过文件名{string.Join(",", nameList)}获取数据失败！";                         
                            errorSb.AppendLine(issueName);
                        }
                        // Skipped when the lookup itself returned null, so the files of a failed
                        // lookup stay in place and stay claimed in Vars.filenameDic.
                        if (searchbyFile != null)
                            MoveWrongFile(pathWrongDiretory, x, errorSb, mixList, file_md5ExistList);
                        string strErrorr = errorSb.ToString().Trim();
                        if (!string.IsNullOrEmpty(strErrorr))
                        {
                           ShowErrorCallback?.Invoke($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}:\r\n{strErrorr}\r\n");
                        }                       
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        ShowErrorCallback?.Invoke(ex.Message);
                    }                    
                });
                // Removing this thread and checking for an empty list happen under one lock, so
                // another thread's removal cannot come between them.
                lock (Vars.UserThreadList)
                {
                if (Vars.UserThreadList.Contains(myThread)) Vars.UserThreadList.Remove(myThread);
                if (Vars.UserThreadList.Count == 0)
                  ShowErrorCallback?.Invoke(string.Format("{0}(结束)：此次操作已完成\r\n\r\n", DateTime.Now.ToString("MM-dd HH:mm:ss")));
                }
            }
            catch (Exception ex)
            {
                // On a failure outside the batch handler, every path of this table is released
                // from Vars.filenameDic so a later scan can claim it again.
                ShowErrorCallback?.Invoke(ex.Message);
                if (AllArr.tf != null && AllArr.tf.files != null) {
                    lock (Vars.filenameDic)
                    AllArr.tf.files.ForEach(x => {
                        if (Vars.filenameDic.Keys.Contains(x)) Vars.filenameDic.Remove(x);
                    });
                }               
            }
        }
        /// <summary>
        /// Handles the leftovers of one batch. The area name is the fourth underscore-separated
        /// part of the table name, so rec_cb_ab_2403 gives ab and the folders abrepeatwrong and
        /// aboutwrong under pathWrongDiretory. Files that matched no record go to outwrong.
        /// Confirmed duplicates go to repeatwrong, and each moved duplicate's record is set to
        /// dl_status 9.
        /// </summary>
        private static void MoveWrongFile(string pathWrongDiretory, List<string> allfileFullList, StringBuilder errorSb, List<Mixture> mixList, List<string> file_md5ExistList)
        {
            if (mixList == null || file_md5ExistList == null || mixList.Count == 0) return;
            // A name with fewer parts, such as rec_cb_ab, ends the method here without moving
            // anything.
            if (mixList[0].table?.Split('_').Length < 4) return;
            string _tableArea = mixList[0].table.Split('_')[3];
            string repeatwrong = pathWrongDiretory + "\\" + _tableArea + "repeatwrong";
            string outwrong = pathWrongDiretory + "\\" + _tableArea + "outwrong";

            //将只在局域网中但数据库中没有数据的文件从局域网中剪切出来到outwrong
            if (allfileFullList.Count != mixList.Count)
            {
                // Equal counts are taken to mean every file matched a record, so the per-file
                // search runs only when they differ.
                allfileFullList.ForEach(a =>
                {
                    var f = mixList.FirstOrDefault(b => b.full_name == a);
                    if (f == null)
                    {
                        // This overload returns an empty string on success and the exception
                        // message otherwise.
                        var moveResult = MoveFile(a, outwrong);
                        if (string.IsNullOrEmpty(moveResult))
                            errorSb.AppendLine($"数据中库中没有文件{a}，已将其放入{outwrong}中");
                    else
                        errorSb.AppendLine($"数据中库中没有文件{a}outwrong，将其放入{outwrong}中失败，因为{moveResult}");
                    }
                });
            }
            //把file_md都重复的文件从局域网中剪切出来到repeatwrong
            if (file_md5ExistList.Count > 0)
            {
                file_md5ExistList.ForEach(m =>
                {
                    var moveError = MoveFile(m, repeatwrong);
                    if (string.IsNullOrEmpty(moveError))
                    {
                        errorSb.AppendLine($"文件{m}的file_md5重复，已将其放入{repeatwrong}中。");
                        var strKj = new StringBuilder();
                        var mixMove=mixList.FirstOrDefault(x=>x.full_name==m);
                        // The status update is attempted only after a successful move, and only
                        // when the path belongs to a record in mixList.
                        if (mixMove != null)
                            UpdateField(Vars.dl_statusStr, 9, mixMove.id, mixMove.table, Vars.fieldsList, Vars.baseUrl + Vars.updateUrl, "[]", ref strKj);
                        if (!string.IsNullOrEmpty(strKj.ToString()))
                            errorSb.AppendLine($"文件{m}的dl_status=9修改失败");
                    }
                    else
                        errorSb.AppendLine($"文件{m}的file_md5重复，将其放入{repeatwrong}中失败，因为{moveError}");

                });
            }

        }
        /// <summary>
        /// Acts only when pages, words and file_size are all zero on the record. It then opens the
        /// PDF at remote_path and posts a single update for each requested sub-field whose value
        /// from Pdf is above zero. Failed updates are gathered into error, one per line; callers
        /// read error, not the returned bool.
        /// </summary>
        private static bool SetPdf(Mixture mix, List<string> subFieldList, out string error)
        {
            bool isTrue = false;
            error = string.Empty;
            if (mix.pages == 0 && mix.words == 0 && mix.file_size == 0)
            {
                if (File.Exists(mix.remote_path))
                {
                    Pdf pdf = null;
                    try
                    {
                        pdf = new Pdf(mix.remote_path);
                        if (subFieldList != null)
                        {
                            string err = "";
                            subFieldList.ForEach(x =>
                            {
                                int p = -1;
                                // Case labels must be constants, so Vars.pagesStr, Vars.wordsStr
                                // and Vars.file_sizeStr have to be const strings. Any other
                                // sub-field keeps p at -1 and is skipped.
                                switch (x)
                                {
                                    case Vars.pagesStr:
                                        p = pdf.pageSum;
                                        break;
                                    case Vars.wordsStr:
                                        p = pdf.pdfWords;
                                        break;
                                    case Vars.file_sizeStr:
                                        p = pdf.pdfFileSize;
                                        break;
                                }
                                if (p > 0)
                                {
                                    StringBuilder sbk = new StringBuilder();
                                    UpdateField(x, p, mix.id, mix.table, Vars.fieldsList, Vars.baseUrl + Vars.updateUrl, "[]", ref sbk);
                                    if (!string.IsNullOrEmpty(sbk.ToString()))
                                        err += sbk.ToString() + "\r\n";
                                }
                            });
                            if (!string.IsNullOrEmpty(err.Trim()))
                                error = err.Trim();
                        }
                    }
                    catch (Exception ex) { pdf?.Dispose(); error = "SetPdf:" + ex.Message; }
                }
                else
                {
                    error = $"文件{mix.full_name}不存在，无法设置words pages file_size";
                }
            }
            return isTrue;
        }

        /// <summary>
        /// Moves the local file to remote_path and reports success only if the moved file exists
        /// with the same length as before. When the share root is not visible, it first connects
        /// with the stored credentials through FileShare.connectState. Errors go into moveError.
        /// </summary>
        private static bool MoveFile(Mixture mix, string remoteRootPath, out string moveError)
        {
            bool isMoveTrue = false;
            moveError = string.Empty;
            bool isConnectLanOk = false;
            if (!Directory.Exists(remoteRootPath)) //目录是否存在
                isConnectLanOk = Models.FileShare.connectState(remoteRootPath, Vars.remoteNamePwdKV.Key, Vars.remoteNamePwdKV.Value);
            else
                isConnectLanOk = true;
            if (isConnectLanOk)
            {
                try
                {
                    // GetFullPath first: under Mono, GetDirectoryName of a \\server\share path mixes separators.
                    var _diretory = Path.GetDirectoryName(Path.GetFullPath(mix.remote_path));
                    if (!Directory.Exists(_diretory)) Directory.CreateDirectory(_diretory);//文件夹不存在，则创建文件夹
                    // Any existing file at the target is deleted first, because File.Move here
                    // does not overwrite.
                    if (File.Exists(mix.remote_path)) File.Delete(mix.remote_path);
                    var _localInfor = new FileInfo(mix.full_name);
                    // The length is read before the move, because afterwards the source no longer
                    // exists.
                    var localLength = _localInfor.Length;
                    File.Move(mix.full_name, mix.remote_path);                      
                    if (File.Exists(mix.remote_path))
                    {
                        var _remoteInfor = new FileInfo(mix.remote_path);
                        if (_remoteInfor.Length == localLength)
                            isMoveTrue = true;
                        else
                            moveError = $"移动失败（file.move）";
                    }
                }
                catch (Exception ex)
                {
                    moveError = "MoveFile:" + ex.Message;
                }
            }
            else
            {
                moveError = "连接局域网失败！";
            }
            return isMoveTrue;
        }
        /// <summary>
        /// Builds root, day, time and file name from cb_time with the MMdd HHmm format, joined by
        /// backslashes, or reports why it could not.
        /// </summary>
        private static string GetRemotePath(Mixture mix, out string errorStr)
        {
            string strResult = string.Empty;
            errorStr = string.Empty;
            if (mix != null)
            {
                var _cbTime = mix.cb_time;
                if (_cbTime != null)
                {
                    try
                    {
                        // The custom format gives one space-separated string, which is split into
                        // the MMdd folder and the HHmm folder.
                        string[] dt = _cbTime.ToString("MMdd HHmm").Split(' ');
                        strResult = string.Format(@"{0}\{1}\{2}\{3}", Vars.remoteRootDiretory, dt[0], dt[1], Path.GetFileName(mix.full_name));
                    }
                    catch (Exception ex)
                    {
                        errorStr = "GetRemotePath:" + ex.Message;
                    }
                }
                else
                {
                    errorStr = $"文件{mix.full_name}的cb_time没有值";
                }
            }
            else errorStr = "GetRemotePath:mix is null";
            return strResult;
        }
      
        /// <summary>
        /// Moves each file whose id is in idList into a folder named after the table area plus
        /// data_localwrong under pathWrongDiretory. It then builds one message: with isDone the
        /// moved names are listed and failures named apart; otherwise the message says the
        /// dl_status 0 update failed. The area comes from the first record's table, so mixList must
        /// be non-empty and its table name must have at least four underscore parts.
        /// </summary>
        private static string DoDl_status0Error(List<int> idList, List<Mixture> mixList, string pathWrongDiretory, bool isDone)
        {
            string errorInfo = string.Empty;
            var names = new List<string>();
            List<string> fullNames = new List<string>();
            List<string> moveFalses = new List<string>();        
               
            string data_localPath = mixList[0].table.Split('_')[3] + "data_localwrong"; //mixList已排重，都是一样的表
            idList.ForEach(n => {
                var mi = mixList.FirstOrDefault(y => y.id == n);
                if (mi != null)
                { fullNames.Add(mi.full_name); names.Add(Path.GetFileName(mi.full_name)); }
                    });
                // Files are moved whatever the update outcome; a non-empty return from MoveFile
                // marks a failure.
                fullNames.ForEach(x => {
                    string mfF = MoveFile(x, pathWrongDiretory + @"\" + data_localPath );
                    if (!string.IsNullOrEmpty(mfF))
                        moveFalses.Add(Path.GetFileName(x));
                });

            if (isDone)
            {
                // Failed names are removed by bare file name, so the list names only the files
                // actually moved.
                names.RemoveAll(m => moveFalses.Contains(m));
                errorInfo += $"经检测，已将文件{string.Join(",", names)}移动到{pathWrongDiretory}中。{(moveFalses.Count == 0 ? "" : $"其中，文件{string.Join(",", moveFalses)}移动失败。")}";
            }
            else
            {
                errorInfo += $"将文件{string.Join(",", names)}的dl_status修改为0失败,已将其移动到{pathWrongDiretory}文件夹。{(moveFalses.Count == 0 ? "" : $"其中{string.Join(",", moveFalses)}移动失败！")}";
            }

            return errorInfo;
        }

        /// <summary>
        /// Moves a file into a folder under its own name, creating the folder and replacing any
        /// file of that name there. Returns an empty string on success or the exception message.
        /// </summary>
        private static string MoveFile(string beforeFullname, string afterDiretory) //移动文件
        {
            string _moveError = string.Empty;
            string _filename = Path.GetFileName(beforeFullname);
            try
            {
                var _afterFullname = Path.Combine(afterDiretory, _filename);
                if (!Directory.Exists(afterDiretory)) Directory.CreateDirectory(afterDiretory);
                if (File.Exists(_afterFullname)) File.Delete(_afterFullname);
                File.Move(beforeFullname, _afterFullname);
            }
            catch (Exception ex)
            {
                _moveError = ex.Message;
            }
            return _moveError;
        }
        /// <summary>
        /// Asks whether the hash is already registered. If the answer is a definite no and the hash
        /// starts with 0, it asks again without that character: 0a1b… is retried as a1b…, so a hash
        /// stored without that digit also counts as existing. A null first answer is returned
        /// without a retry; on a retry, errorStr comes from the second call.
        /// </summary>
        private static bool? DistinctFile_md5Exist(string file_md5, string url, out string errorStr)
        {
            bool? _exist = Filemd5Exist(file_md5, url, out errorStr); //先正常查询，若不存在则减掉首字符查询
            if (_exist == false)
            {
                if (file_md5.StartsWith("0"))
                {
                     var _file_md5 = file_md5.Substring(1);
                    _exist = Filemd5Exist(_file_md5, url, out errorStr);
                }
            }
            return _exist;
        }
        /// <summary>
        /// Returns null for an empty hash without sending a request. It also returns null, with the
        /// raw reply in errorStr, when the reply does not parse as DistinctFile_md5; otherwise it
        /// returns the Exist flag.
        /// </summary>
        private static bool? Filemd5Exist(string file_md5, string url, out string errorStr)
        {
            bool? exist = null;
            errorStr = string.Empty;
            if (!string.IsNullOrEmpty(file_md5))
            {
                string rr = GetResult(url + file_md5);
                DistinctFile_md5 distinctFile_md5 = JsonToSingleT<DistinctFile_md5>(rr);
                if (distinctFile_md5 != null)
                {
                    if (distinctFile_md5.Exist)
                        exist = true;
                    else
                        exist = false;
                }
                else
                    errorStr = rr;

            }
            return exist;
        }
        /// <summary>
        /// True only when the update was built and the post reply equals trueStr; a null update
        /// sends nothing and returns false.
        /// </summary>
        private static bool IsUpdateDone(UpdateField up, string trueStr, string url)
        {
            bool isTrue = false;
            if (up != null)
            {
                string datas = JsonConvert.SerializeObject(up);
                string strResult = PostResult(datas, url);
                if (strResult == trueStr) isTrue = true;
            }
            return isTrue;
        }
        /// <summary>
        /// Merges the three JSON columns of one record into a Mixture: process gives dl_status and
        /// cb_time, evaluation gives pages and words, and source gives file_md5, file_size,
        /// remote_path and file_name. A Mixture is created only if at least one column parses;
        /// otherwise null is returned. Exceptions are rethrown to the caller unchanged.
        /// </summary>
        private static Mixture GetMixtue(string table, int id, string source_jsonStr, string evaluation_jsonStr, string procession_jsonStr,List<string> filenameList)
        {
            Mixture mix = null;
           
            try
            {
                Source_json s_json = JsonToSingleT<Source_json>(source_jsonStr);              
                var e_json = JsonToSingleT<Evaluation_json>(evaluation_jsonStr);
                var p_json = JsonToSingleT<Process_json>(procession_jsonStr);
                if (p_json != null)
                {
                    // The dl_status assignment shares its line with the null check, but it always
                    // runs inside this block.
                    if (mix == null) mix = new Mixture();mix.dl_status = p_json.dl_status;
                    mix.cb_time = p_json.cb_time;
                }
                if (e_json != null)
                {
                    if (mix == null) mix = new Mixture();
                    mix.pages = e_json.pages;
                    mix.words = e_json.words;
                }
                if (s_json != null)
                {
                    if (mix == null) mix = new Mixture();
                    mix.file_md5 = s_json.file_md5;
                    mix.file_size = s_json.file_size;
                    mix.remote_path = s_json.remote_path;
                    // Matching is by bare name, so if two paths in one batch share a name, the
                    // first one wins; with no match, full_name is null.
                    mix.full_name = filenameList.FirstOrDefault(x => Path.GetFileName(x) == s_json.file_name);
                }
                if (mix != null) mix.id = id;
                if (mix != null)
                {
                    var _cbTime = mix.cb_time;
                    // The yyMM HHmm format always yields two parts, so the JSON remote_path is
                    // replaced with root, a yyMM folder, an HHmm folder such as 1405, and the file
                    // name.
                    string[] dt = _cbTime.ToString("yyMM HHmm").Split(' ');
                    if (dt.Length == 2)
                        mix.remote_path = string.Format(@"{0}\{1}\{2}\{3}", Vars.remoteRootDiretory, dt[0], dt[1], Path.GetFileName(mix.full_name));
                }
                // table is set last. Do, MoveWrongFile and DoDl_status0Error read it to address
                // updates and to name the folders for unmatched, duplicate and mismatched files.
                if (mix != null) mix.table = table;
            }
            catch (Exception) { throw; }
            return mix;
        }
    }
}
