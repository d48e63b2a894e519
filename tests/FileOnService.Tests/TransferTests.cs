using FileOnService.Defines;
using FileOnService.Handlers;
using FileOnService.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace FileOnService.Tests
{
    public class TransferTests
    {
        static object Row(int id, string name, string md5, long size = 0) => new
        {
            id,
            source_json = new { file_name = name, file_md5 = md5, file_size = size, remote_path = "" },
            evaluation_json = new { pages = 0, words = 0 },
            process_json = new { dl_status = 1, cb_time = "2024-12-10T10:30:00" },
        };

        [Fact]
        public void RunMovesEachFileAndUpdatesItsRecord()
        {
            // Files sit in a user folder, then a batch folder; the user folder's name maps to the
            // short name inside the table name.
            string dire = Stand.TempDir(), folder = Path.Combine(dire, "zhangsan", "012412seekerfiles");
            string good = Stand.Pdf(Path.Combine(folder, "good.pdf"), "good file here");
            string dup = Stand.Pdf(Path.Combine(folder, "dup.pdf"), "a duplicate");
            string changed = Stand.Pdf(Path.Combine(folder, "changed.pdf"), "changed");
            Stand.Pdf(Path.Combine(folder, "stray.pdf"), "no record");
            // A second table whose batch has no duplicate, and whose big.pdf has a record too large to read.
            Stand.Pdf(Path.Combine(dire, "lisi", "022412seekerfiles", "other.pdf"), "other");
            Stand.Pdf(Path.Combine(dire, "lisi", "022412seekerfiles", "stray2.pdf"), "no record either");
            Stand.Pdf(Path.Combine(dire, "lisi", "022412seekerfiles", "big.pdf"), "big");
            // The duplicate's md5 is put in the server's known list so that the md5 check finds
            // it.
            string dupMd5 = Forms.GetFileMD5(dup);
            var server = Stand.Serve(new
            {
                users = new object[0],
                tables = new Dictionary<string, object[]>
                {
                    ["rec_cb_zs_2412"] = new[] { Row(1, "good.pdf", Forms.GetFileMD5(good)), Row(2, "dup.pdf", dupMd5), Row(3, "changed.pdf", "0123") },
                    ["rec_cb_ls_2412"] = new[] { Row(4, "other.pdf", "0123"), Row(5, "big.pdf", "0123", 3000000000) },
                },
                md5 = new[] { dupMd5 },
            });
            // The list is taken from the server, so both rec_cb tables are known to GetFilesEvery.
            Vars.tableList = Forms.GetAllUserTables(Vars.baseUrl + Vars.allTableUrl);
            // A share path in the program's own form, \\tmp\fos-…\share, that MONO_IOMAP and stubs/net map into dire.
            string share = Path.Combine(dire, "share");
            Vars.remoteRootDiretory = @"\\" + share.TrimStart('/').Replace('/', '\\');
            var tables = new List<TableFiles>();
            // An empty string means the root folder was found; the per-table file lists come back
            // through tables.
            Assert.Equal("", Forms.GetFilesEvery(dire, new Dictionary<string, string> { ["zhangsan"] = "zs", ["lisi"] = "ls" }, ref tables));

            var log = new StringBuilder();
            int done = 0;
            // The callbacks are called from the worker threads, so appends to log are locked. done
            // keeps the highest count reported, because reports from two threads can arrive out of
            // order.
            Forms.ShowErrorCallback = x => { lock (log) log.AppendLine(x); };
            Forms.ShowHasDoneCallback = x => done = Math.Max(done, x);
            // The shared counter is reset before any thread starts.
            Vars.hasDongNum = 0;
            var threads = tables.Select(t =>
            {
                // numOnetime is far above the file count. The wrong folder is dire, a backslash,
                // the third '_' part of the table name and "wrong"; for example rec_cb_zs_2412
                // gives dire\zswrong.
                var work = new TableNumWrong { tf = t, numOnetime = 5000, pathWrongDiretory = dire + "\\" + t.table.Split('_')[2] + "wrong" };
                var thread = new Thread(Forms.Do);
                Vars.UserThreadList.Add(thread);
                work.myThread = thread;
                thread.Start(work);
                return thread;
            }).ToList();
            // Both tables must finish before the server's data is read.
            threads.ForEach(t => t.Join());

            var rows = server.Data["tables"]["rec_cb_zs_2412"];
            // Reads one nested field of a record as a plain object; JSON integers come back as
            // long, hence the L suffixes below.
            Func<int, string, string, object> value = (id, field, sub) => rows.Single(r => (int)r["id"] == id)[field][sub].ToObject<object>();
            string moved = Path.Combine(share, "2412", "1030", "good.pdf");
            Assert.True(File.Exists(moved));
            Assert.Equal(Vars.remoteRootDiretory + @"\2412\1030\good.pdf", value(1, "source_json", "remote_path"));
            Assert.Equal(16L, value(1, "process_json", "dl_status"));
            Assert.Equal(1L, value(1, "evaluation_json", "pages"));
            Assert.Equal(3L, value(1, "evaluation_json", "words"));
            Assert.Equal(new FileInfo(moved).Length, value(1, "source_json", "file_size"));
            Assert.Contains(Forms.GetFileMD5(moved), server.Data["md5"].Select(m => (string)m));

            // Each set-aside file lands in a subfolder named after its kind under the table's
            // wrong folder: repeat for a known md5, data_local for an md5 that differs from the
            // record, out for a file with no record.
            Assert.True(File.Exists(Path.Combine(dire, "zswrong", "2412repeatwrong", "dup.pdf")));
            Assert.Equal(9L, value(2, "process_json", "dl_status"));
            Assert.True(File.Exists(Path.Combine(dire, "zswrong", "2412data_localwrong", "changed.pdf")));
            Assert.Equal(0L, value(3, "process_json", "dl_status"));
            Assert.True(File.Exists(Path.Combine(dire, "zswrong", "2412outwrong", "stray.pdf")));
            Assert.True(File.Exists(Path.Combine(dire, "lswrong", "2412data_localwrong", "other.pdf")));
            Assert.True(File.Exists(Path.Combine(dire, "lswrong", "2412outwrong", "stray2.pdf")));

            // The batch folder ends up empty because every file was either moved or set aside.
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Equal(5, done);
            Assert.Contains("(结束)", log.ToString());
        }

        [Fact]
        public void GetFilesEveryMapsListedDateFoldersToTables()
        {
            string dire = Stand.TempDir();
            string zs = Stand.Pdf(Path.Combine(dire, "zhangsan", "012412seekerfiles", "a.pdf"), "a");
            // A batch folder whose table is not in Vars.tableList is skipped.
            Stand.Pdf(Path.Combine(dire, "zhangsan", "012501seekerfiles", "b.pdf"), "not listed");
            // A folder name without the leading two digits is not taken as a batch.
            Stand.Pdf(Path.Combine(dire, "zhangsan", "2412seekerfiles", "c.pdf"), "not a date folder");
            string ls = Stand.Pdf(Path.Combine(dire, "lisi", "022412seekerfiles", "d.pdf"), "d");
            Vars.tableList = new List<string> { "rec_cb_zs_2412", "rec_cb_ls_2412" };
            var map = new Dictionary<string, string> { ["zhangsan"] = "zs", ["lisi"] = "ls" };
            var tables = new List<TableFiles>();
            Assert.Equal("", Forms.GetFilesEvery(dire, map, ref tables));
            // One entry per table that has files, each listing only its own file.
            Assert.Equal(new[] { "rec_cb_zs_2412", "rec_cb_ls_2412" }, tables.Select(t => t.table));
            Assert.Equal(new[] { zs }, tables[0].files);
            Assert.Equal(new[] { ls }, tables[1].files);

            string missing = Path.Combine(dire, "none");
            // A root that does not exist gives the message 不存在文件夹 followed by the path, instead of
            // throwing.
            Assert.Equal("不存在文件夹" + missing, Forms.GetFilesEvery(missing, map, ref tables));
        }
    }
}
