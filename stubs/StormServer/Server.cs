// Stand-in for the three servers that FileOnService talks to and that can't be had here: the
// storm record server (:8905), the md5 service (:8102) and the sign-in server (:8307), all on
// 127.0.0.1. It loads a JSON data file (users; tables, each a list of rows with id, source_json,
// evaluation_json and process_json; the md5 values already known), keeps its state in memory and
// answers from that state. Run: mono StormServer.exe data.json
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace StormServer
{
    public class Server
    {
        public JObject Data;
        readonly HttpListener listener = new HttpListener();

        public Server(string dataJson)
        {
            Data = JObject.Parse(dataJson);
            foreach (int port in new[] { 8905, 8102, 8307 }) listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        static void Main(string[] args)
        {
            new Server(File.ReadAllText(args[0])).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Answer(context));
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string answer;
            lock (Data) answer = Route(context.Request, body);
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // Routed by port and path alone: the program sends GET as "get".
        string Route(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath;
            var md5 = (JArray)Data["md5"];
            switch (request.Url.Port + path)
            {
                case "8905/storm/text":
                    return "yes";
                case "8905/m/storm/all":
                    return new JArray(((JObject)Data["tables"]).Properties().Select(t =>
                        new JObject { ["table_name"] = t.Name, ["table_rows"] = t.Value.Count() })).ToString();
                case "8905/storm/filenamesearch":
                    var search = JObject.Parse(body);
                    var names = search["fileNameList"].Values<string>().ToList();
                    return new JArray(Rows((string)search["table"])
                        .Where(r => names.Contains((string)r["source_json"]["file_name"]))
                        .Select(r => new JObject
                        {
                            ["id"] = r["id"],
                            ["source_json"] = r["source_json"].ToString(Formatting.None),
                            ["evaluation_json"] = r["evaluation_json"].ToString(Formatting.None),
                            ["process_json"] = r["process_json"].ToString(Formatting.None),
                        })).ToString();
                case "8905/storm/update":
                    var update = JObject.Parse(body);
                    var rows = Rows((string)update["table"]);
                    var failed = new JArray();
                    foreach (int id in update["ids"].Values<int>())
                    {
                        var row = rows.FirstOrDefault(r => (int)r["id"] == id);
                        if (row?[(string)update["field"]] is JObject field) field[(string)update["subField"]] = update["val"];
                        else failed.Add(id);
                    }
                    return failed.ToString(Formatting.None);
                case "8307/login/mac":
                    return SignIn(u => string.Equals((string)u["mac"], request.QueryString["mac"], StringComparison.OrdinalIgnoreCase));
                case "8307/login/pwd":
                    var login = JObject.Parse(body);
                    return SignIn(u => (string)u["username"] == (string)login["username"] && (string)u["password"] == (string)login["password"]);
            }
            if (request.Url.Port == 8102 && path.StartsWith("/v1/md5/add/"))
            {
                md5.Add(path.Substring("/v1/md5/add/".Length));
                return "null";
            }
            if (request.Url.Port == 8102 && path.StartsWith("/v1/md5/"))
            {
                string value = path.Substring("/v1/md5/".Length);
                bool exist = md5.Values<string>().Contains(value);
                return new JObject { ["Md5"] = value, ["Exist"] = exist, ["Msg"] = exist ? "已存在" : "不存在" }.ToString();
            }
            return null;
        }

        JArray Rows(string table) => Data["tables"][table] as JArray ?? new JArray();

        string SignIn(Func<JToken, bool> match)
        {
            var user = Data["users"].FirstOrDefault(match);
            if (user == null) return new JObject { ["success"] = false, ["message"] = "用户名或密码错误" }.ToString();
            return new JObject
            {
                ["user_id"] = user["username"],
                ["nickname"] = user["nickname"],
                ["role"] = user["role"],
                ["shortName"] = user["shortName"],
                ["token"] = Guid.NewGuid().ToString("N"),
                ["success"] = true,
            }.ToString();
        }
    }
}
