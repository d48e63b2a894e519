using FileOnService.Defines;
using FileOnService.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FileOnService.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// One user with role 65536 and one rec_cb table. user_log is present but must not reach
        /// Vars.tableList.
        /// </summary>
        static readonly object data = new
        {
            users = new[] { Stand.User("zhangsan", 65536) },
            tables = new { rec_cb_zs_2412 = new object[0], user_log = new object[0] },
            md5 = new string[0],
        };

        /// <summary>Runs act on the dialog T once the modal loop that shows it is running.</summary>
        static void WhenShown<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks on the UI thread only while a message loop runs, and the
            // dialog's modal loop is such a loop. Polling every 50 ms covers the delay before the
            // form becomes visible.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // Stopping before act runs means act runs only once, even if act itself pumps
                // messages.
                timer.Stop();
                act(form);
            };
            timer.Start();
        }

        static Form1 Start(string password)
        {
            // With null nothing is written, so the start reuses the current directory, file and
            // Vars.endsave left by the previous step, as ClosingSavesSettingsAndLog needs.
            if (password != null)
            {
                Environment.CurrentDirectory = Stand.TempDir();
                // The mapping file uses the name=short-name form, and the test expects Form1 to
                // show its content in tbDotrtoryToTable.
                File.WriteAllText("map.txt", "zhangsan=zs");
                var saved = new EndSave { name = "zhangsan", password = password, FileToName = Path.GetFullPath("map.txt") };
                File.WriteAllText(Vars.endSavePath, JsonConvert.SerializeObject(saved));
            }
            // Cleared so that a failed login cannot leave an earlier test's user in place.
            Vars.user = null;
            WhenShown<FrmLogin>(login =>
            {
                Stand.Call(login, "button1_Click", null, null);
                // A failed login leaves the dialog open, so it is closed explicitly to end its
                // modal loop.
                login.Close();
            });
            var form = new Form1();
            form.Show();
            return form;
        }

        static string Text(Form form, string control) => Stand.Field<Control>(form, control).Text;

        [Fact]
        public void StartLogsInWithSavedPasswordAndListsTables()
        {
            Stand.Serve(data);
            var form = Start("pw-zhangsan");
            Assert.Equal("内网", Stand.Field<ToolStripStatusLabel>(form, "tsslInOut").Text);
            Assert.Equal("zh", Stand.Field<ToolStripStatusLabel>(form, "tsslUser").Text);
            Assert.True(Stand.Field<Button>(form, "button1").Enabled);
            Assert.Equal("zhangsan=zs", Text(form, "tbDotrtoryToTable"));
            Assert.Equal(new[] { "rec_cb_zs_2412" }, Vars.tableList);
            Assert.Equal("127.0.0.1", Text(form, "lbIp"));
            Assert.Equal(@"\\127.0.0.1\cb", Vars.remoteRootDiretory);
            form.Dispose();
        }

        [Fact]
        public void StartWithNeitherAddressAnsweringOpensWithNoTables()
        {
            Stand.Serve(data);
            // Both probes now fail. Sign-in still works because it goes to logUrl, which
            // Stand.Serve pointed at port 8307. An empty baseUrl must leave the table list empty.
            Vars.inUrl = Vars.outUrl = "http://127.0.0.2";
            Vars.baseUrl = string.Empty;
            var form = Start("pw-zhangsan");
            Assert.Equal("内外网不能用", Stand.Field<ToolStripStatusLabel>(form, "tsslInOut").Text);
            Assert.Equal("zh", Stand.Field<ToolStripStatusLabel>(form, "tsslUser").Text);
            Assert.Empty(Vars.tableList);
            form.Dispose();
        }

        [Fact]
        public void RunOnMissingFolderShowsMessageOnFormThreadAndEnablesRunAgain()
        {
            Stand.Serve(data);
            var form = Start("pw-zhangsan");
            // A folder that does not exist makes each run end in a message box instead of moving
            // files.
            Stand.Field<TextBox>(form, "tbSelectFolder").Text = Path.Combine(Stand.TempDir(), "missing");
            var boxesOnOtherThread = new System.Collections.Generic.List<bool>();
            // Closes every visible window other than Form1 and records InvokeRequired for each.
            // False means the message box belongs to the thread the timer runs on, the form's UI
            // thread.
            var closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) => Application.OpenForms.OfType<Form>().Where(f => f.Visible && !(f is Form1)).ToList()
                .ForEach(box => { boxesOnOtherThread.Add(box.InvokeRequired); box.Close(); });
            closer.Start();
            var button = Stand.Field<Button>(form, "button1");
            var timers = new System.Collections.Generic.List<System.Timers.Timer>();
            // Run, and once the message re-enables 执行, run again.
            for (int run = 0; run < 2; run++)
            {
                Stand.Call(form, "button1_Click", null, null);
                // Vars.time is captured after each click, so the first run's timer can be checked
                // after the second run has replaced it.
                timers.Add(Vars.time);
                // Pumps messages for up to 5 s (500 × 10 ms) until the message is closed and the
                // run button is enabled again. It then pumps another 300 ms so that a stray second
                // message would show up and be counted.
                for (int i = 0; i < 500 && !button.Enabled; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                for (int i = 0; i < 30; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            }
            // Stopped so that the last run's timer cannot fire into later tests.
            Vars.time.Stop();
            closer.Stop();
            // One message a run, and the second run's timer replaces the first.
            Assert.Equal(new[] { false, false }, boxesOnOtherThread);
            Assert.False(timers[0].Enabled);
            Assert.True(button.Enabled);
            form.Dispose();
        }

        [Fact]
        public void FailedLoginLeavesRunDisabled()
        {
            Stand.Serve(data);
            // A wrong saved password makes the sign-in fail. Start closes the dialog, and Form1
            // must report the failure and keep the run button disabled.
            var form = Start("wrong");
            Assert.Equal("登录失败！", Stand.Field<ToolStripStatusLabel>(form, "tsslUser").Text);
            Assert.False(Stand.Field<Button>(form, "button1").Enabled);
            form.Dispose();
        }

        [Fact]
        public void CtrlPChoosesShareServer()
        {
            Stand.Serve(data);
            var form = new Form1();
            WhenShown<FrmRemteIp>(dialog =>
            {
                Stand.Field<ComboBox>(dialog, "cbIp").Text = "127.0.0.9";
                Stand.Call(dialog, "button1_Click", null, null);
            });
            // Ctrl+P goes straight to the private key handler, which must open FrmRemteIp modally.
            // The WhenShown callback fills in the address and confirms it.
            Stand.Call(form, "Form1_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.P));
            Assert.Equal("127.0.0.9", Vars.defaultRemoteIp);
            Assert.Contains("127.0.0.9", Vars.remoteIpList);
            // The address must reach Form1 through the dialog's callback and update both the label
            // and the share root.
            Assert.Equal("127.0.0.9", Text(form, "lbIp"));
            Assert.Equal(@"\\127.0.0.9\cb", Vars.remoteRootDiretory);
            form.Dispose();
        }

        [Fact]
        public void ClosingSavesSettingsAndLog()
        {
            Stand.Serve(data);
            var form = Start("pw-zhangsan");
            Stand.Field<TextBox>(form, "tbContent").Text = "日志";
            form.Close();
            // The saved file must not hold the plain password, while Vars.endsave in memory still
            // does.
            var saved = JsonConvert.DeserializeObject<EndSave>(File.ReadAllText(Vars.endSavePath));
            Assert.Equal("zhangsan", saved.name);
            Assert.NotEqual("pw-zhangsan", saved.password);
            Assert.Equal("pw-zhangsan", Vars.endsave.password);
            Assert.Equal(Vars.remoteIpList, saved.remoteIpList);
            Assert.Equal(Path.GetFullPath("map.txt"), saved.FileToName);
            // The log text must end up as the only file in a log folder under the current
            // directory.
            Assert.Equal("日志", File.ReadAllText(Directory.GetFiles("log").Single()));
            // The next start decrypts the saved password and logs in with it.
            Vars.endsave.password = null;
            Assert.Equal("zh", Stand.Field<ToolStripStatusLabel>(Start(null), "tsslUser").Text);
        }
    }
}
