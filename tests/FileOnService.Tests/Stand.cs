using FileOnService.Defines;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileOnService.Tests
{
    /// <summary>
    /// The server stand-in for the whole test run, on 127.0.0.1, and what the tests share.
    /// </summary>
    static class Stand
    {
        static StormServer.Server server;

        public static StormServer.Server Serve(object data)
        {
            // Resets the addresses on every call, since tests change them; sign-in uses its own
            // port.
            Vars.inUrl = Vars.outUrl = Vars.baseUrl = "http://127.0.0.1";
            Vars.logUrl = "http://127.0.0.1:8307";
            Vars.defaultRemoteIp = "127.0.0.1";
            // Started only once; the listener keeps its ports for the whole run.
            if (server == null) { server = new StormServer.Server("{}"); server.Start(); }
            server.Data = Newtonsoft.Json.Linq.JObject.FromObject(data);
            return server;
        }

        /// <summary>
        /// The password is "pw-" plus the name, and shortName is the name's first two letters, so a
        /// name needs at least two characters or Substring throws.
        /// </summary>
        public static object User(string name, int role, string mac = "") =>
            new { username = name, password = "pw-" + name, mac, role, shortName = name.Substring(0, 2), nickname = name };

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A PDF with one page for each text given.</summary>
        public static string Pdf(string path, params string[] pages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                PdfWriter.GetInstance(document, stream);
                document.Open();
                // NewPage follows each text. The final NewPage leaves an empty page, which iText
                // does not write, so two texts give two pages.
                foreach (string text in pages) { document.Add(new Paragraph(text)); document.NewPage(); }
                document.Close();
            }
            return path;
        }

        /// <summary>
        /// If the name is wrong, GetField gives null and the call throws NullReferenceException
        /// instead of returning a default.
        /// </summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        public static void Call(object owner, string method, params object[] args) =>
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
    }
}
