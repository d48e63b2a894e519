/*
 * A Windows Forms tool that signs a user in, then scans a local folder and starts one background
 * worker per mapped database table, repeating the scan hourly. Form1_Load first restores saved
 * state from Vars.endSavePath into Vars.endsave, then shows FrmLogin, which reads that state to
 * prefill its fields. Clicking button1 starts a timer whose ticks call DoWork2. DoWork2 parses the
 * "folder=table" text, collects files through Forms.GetFilesEvery and hands each table's files to
 * Forms.Do on its own thread; the thread reports back through callbacks that write to this form's
 * labels and log box. On closing, the state is written back as JSON with the password protected,
 * and the log box text goes to a timestamped file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using iTextSharp.text.pdf;
using FileOnService.Models;
using FileOnService.Handlers;
using FileOnService.Defines;

namespace FileOnService
{
    public class Form1 : Form
    {
        Label label2;
        FolderBrowserDialog folderBrowserDialog1 ;
        TextBox tbSelectFolder;
        Panel panel1;
        Label label3;
        Panel panel2;
        TextBox tbContent;
        StatusStrip statusStrip1;
        ToolStripStatusLabel tsslInOut;
        ToolStripStatusLabel tsslUser;
        Button button1;
        Label lbM;
        Label label4;
        Label lbN;
        WatermarkTextBox tbDotrtoryToTable;
        Label label1;
        Label lbIp;
        Label label5;
        MenuStrip menuStrip1;
        ToolStripMenuItem 说明ToolStripMenuItem;
        ToolStripMenuItem 生成文件夹ToolStripMenuItem;
        Label label6;
        Panel panel3;
        Button button2;
        Label label7;
        IContainer components = null;

        public Form1()
        {
            InitializeComponent();
            // Turned off so that the timer thread running DoWork2, and the worker threads calling
            // the Show* callbacks, can set control text directly.
            CheckForIllegalCrossThreadCalls = false;
        }


        private void Form1_Load(object sender, EventArgs e)
        {
            /*服务器端电脑上的文件夹*/
            tbSelectFolder.Text = @"Z:\";
            tbDotrtoryToTable.WatermarkText = "指定表：格式如：xiaoming=xm;xiaohong=xh";
            tbDotrtoryToTable.Text = "zhangsan=zs;lisi=ls";

            // Runs before the login dialog because FrmLogin.InitNamePwd prefills the name and
            // password from the Vars.endsave loaded here.
            InitEndsave();

            SetEdition();
            /*最后页面的网址*/
            Forms.SetInOutUrl(tsslInOut);
            /*用户登录成功后显示用户名*/
            Action<string> showUserName = ShowUserName();

            // FrmLogin tries an automatic login in its Load handler. LoginStatus sets DialogResult
            // to OK on success, which closes this modal dialog.
            FrmLogin login = new FrmLogin();
            login.ShowUsernameCallback = showUserName;
            if (DialogResult.OK != login.ShowDialog()) {
                tsslUser.Text = "登录失败！";
                button1.Enabled = false;
            }
            else
            {
                if (!button1.Enabled) button1.Enabled = true;
                // After a successful login, the table list is fetched and the remote root is
                // derived from the default host; for host "srv" this gives \\srv\cb.
                Vars.tableList = Forms.GetAllUserTables(Vars.baseUrl + Vars.allTableUrl);
                lbIp.Text = Vars.defaultRemoteIp;
                Vars.remoteRootDiretory = SetRemoteRootDiretory(Vars.defaultRemoteIp);
            }   
        }

        /// <summary>
        /// 在标题中显示在线版本号
        /// </summary>
        private void SetEdition()
        {
            string t = "";
            try
            {
                // Throws when the program is not running as a ClickOnce deployment. The empty
                // catch then leaves t as "", so the title is unchanged.
                var v = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion;
                t = v.ToString();
                string[] n = t.Split('.');
                t = $"{n[0]}.{n[1]}.{n[2]}.{int.Parse(n[3]) + 1}";
            }
            catch { }
            Text = Text + t;
        }
        /// <summary>
        /// 发送用户名的回调
        /// </summary>
        private Action<string> ShowUserName()
        {
            // Handed to FrmLogin, whose LoginStatus calls it with the user's short name on
            // success, or with "" on failure.
            return new Action<string>(x =>
            {
                tsslUser.Text = x;
            });
        }
       
        /// <summary>
        /// 此处初始化上次的信息
        /// </summary>
        private void InitEndsave()
        {
            if (File.Exists(Vars.endSavePath))
            {
                /* 读取上次保存的endsave */
                string s = File.ReadAllText(Vars.endSavePath);
                Vars.endsave = Forms.JsonToSingleT<EndSave>(s);
                if (Vars.endsave != null)
                {
                    // A saved value that is not Base64, or that the current Windows user cannot
                    // decrypt, is returned unchanged. A password saved as plain text therefore
                    // still loads.
                    Vars.endsave.password = UnprotectPassword(Vars.endsave.password);
                    if (Vars.endsave.remoteIpList != null)
                    {
                        // Merges the saved hosts into Vars.remoteIpList without duplicates and
                        // keeps any entries that are already there.
                        if (Vars.remoteIpList == null) Vars.remoteIpList = new List<string>();
                        Vars.endsave.remoteIpList.ForEach(x =>
                        {
                            if (!Vars.remoteIpList.Contains(x)) Vars.remoteIpList.Add(x);
                        });
                    }
                    // FileToName is the path of a mapping file picked with button2. Its text
                    // replaces the default mapping, and label7 keeps the path so the closing
                    // handler saves it again.
                    if (!string.IsNullOrWhiteSpace(Vars.endsave.FileToName))
                    {
                        if (File.Exists(Vars.endsave.FileToName))
                        {
                            tbDotrtoryToTable.Text = File.ReadAllText(Vars.endsave.FileToName);
                            label7.Text = Vars.endsave.FileToName;
                        }
                    }
                    
                }

            }
        }
        private string SetRemoteRootDiretory(string remoteIp)
        {
            return @"\\" + remoteIp + @"\cb";
        }
        /// <summary>
        /// Uses DPAPI with CurrentUser scope, so only the same Windows account can decrypt the
        /// value. Null and empty strings pass through unchanged.
        /// </summary>
        private static string ProtectPassword(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            byte[] b = ProtectedData.Protect(Encoding.UTF8.GetBytes(s), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(b);
        }
        private static string UnprotectPassword(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            try
            {
                byte[] b = ProtectedData.Unprotect(Convert.FromBase64String(s), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(b);
            }
            catch (FormatException) { return s; }
            catch (CryptographicException) { return s; }
        }
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Vars.endsave is still null here when no state file existed and the login dialog
            // never created one.
            if (Vars.endsave == null) Vars.endsave = new EndSave();
            /* 将最新的List存储进去吧 */
            Vars.endsave.remoteIpList = Vars.remoteIpList;
            Vars.endsave.FileToName = label7.Text;
            string pwd = Vars.endsave.password;
            // The password is encrypted only for the JSON text, then the plain value is put back
            // so the in-memory state stays usable.
            Vars.endsave.password = ProtectPassword(pwd);
            string s = JsonConvert.SerializeObject(Vars.endsave);
            Vars.endsave.password = pwd;
            File.WriteAllText(Vars.endSavePath, s);
           
            /*记下最后文本框的内容，记录于 log 目录下带时间的文件中*/
            string q = tbContent.Text.Trim();
            if (!string.IsNullOrEmpty(q))
            {
                // A relative path, so the log folder is created under the current working
                // directory; each file name carries a yyyyMMddHHmmss stamp.
                string p = string.Format(@"log\log{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmss"));
                var dir = Path.GetDirectoryName(p);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(p, q);
            }
            
        }

        private void textBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            /*选择文件夹*/
            Forms.SelectFolder(tbSelectFolder,folderBrowserDialog1);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Both a logged-in user and a default server must be present before a run can start.
            if (Vars.user == null) { MessageBox.Show("未登录！");return; }
            if (string.IsNullOrEmpty(Vars.defaultRemoteIp)) { MessageBox.Show("请指定服务器！");return; }
            // The button stays off after starting; it comes back only after a scan error, and a click
            // then replaces the timer.
            button1.Enabled = false;
            
          

            SetTimer();
        }

        /// <summary>
        /// Called from Time_Elapsed, so it runs on a timer thread, not on the UI thread.
        /// </summary>
        private void DoWork2()
        {
            /*要转移的文件夹*/
            string dire = tbSelectFolder.Text.Trim();

            /*将请求接口与文件统一起来 转移前wrong数量*/
            Vars.hasDongNum = 0;
            Dictionary<string, string> diretoryToTableDic = new Dictionary<string, string>();

            /*文件夹的名字 数据库表名*/
            bool hasSameDire = false;
            // Splits on ASCII or full-width semicolons, and entries without exactly one '=' are
            // skipped. For example, "zhangsan=zs;lisi=ls" gives {zhangsan→zs, lisi→ls}.
            tbDotrtoryToTable.Text.Trim().Split(new string[] { ";", "；" }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(x =>
            {
                string[] a = x.Split('=');
                if (a.Length == 2)
                {
                    if (!diretoryToTableDic.Keys.Contains(a[0].Trim())) diretoryToTableDic.Add(a[0].Trim(), a[1].Trim());
                    else hasSameDire = true;
                }
            });
            // A repeated folder name stops the scan before any file is read. button1 stays
            // disabled, and the timer still runs the scan again in an hour.
            if (hasSameDire) { Invoke(new Action(() => MessageBox.Show(label1.Text + "有重复的文件名")));return; }
            
            /* 各个表的文件，和总的表文件以及wrong累积数量等信息 */
            List<TableFiles> tableFIles = new List<TableFiles>();

            /*将每个文件夹转换于一个单一的变量中 在执行写入wrong前提前预处理 获取各个参数*/
            string erro = Forms.GetFilesEvery(dire, diretoryToTableDic, ref tableFIles);

            int sum = 0;
            tableFIles.ForEach(x => sum += x.files.Count);
            // lbM shows the total file count, and lbN, which ShowHasDone updates, shows progress
            // against it.
            lbM.Text = sum.ToString();

            // On a collection error, button1 is enabled again so a click can replace the timer.
            if (!string.IsNullOrEmpty(erro)) { Invoke(new Action(() => MessageBox.Show(erro))); button1.Enabled = true; return; }

            // The callbacks are set on the static Forms before any worker starts, so every thread
            // reports to this form.
            Forms.ShowErrorCallback = ShowError();
            Forms.ShowDoingCallback = ShowDoing();
            Forms.ShowHasDoneCallback = ShowHasDone();
            tableFIles.ForEach(x =>
            {
                /* 从该开始*/
                TableNumWrong tableNumWrong = new TableNumWrong();
                tableNumWrong.tf = x;
                tableNumWrong.numOnetime = 5000;
                string[] n = x.table.Split('_');
                // Uses the third '_'-separated part of the table name. With dire "D:\data" and
                // table "t_u_zs", the path is "D:\data\zswrong"; a name with fewer than two
                // underscores throws here.
                tableNumWrong.pathWrongDiretory = dire + "\\" + n[2] + "wrong";
                /*多线程*/
                Thread t = new Thread(new ParameterizedThreadStart(Forms.Do));
                lock (Vars.UserThreadList) Vars.UserThreadList.Add(t);
                t.IsBackground = true;
                tableNumWrong.myThread = t;
                t.Start(tableNumWrong);

            });
        }

        private Action<string> ShowError()
        {
            return new Action<string>(x =>
            {
                // The lock serializes the read-append-write done by several worker threads, so no
                // line is lost between the read and the write.
                lock (tbContent) tbContent.Text = tbContent.Text + x + "\r\n";
            });
        }

        private Action<string> ShowDoing()
        {
            return new Action<string>(x =>
            {
                label3.Text = x + "\r\n";
            });
        }

        private Action<int> ShowHasDone()
        {
            return new Action<int>(x =>
            {
                lbN.Text = x.ToString();
            });
        }


        private void SetTimer()
        {
            // Disposes any earlier timer, so a click after a scan error leaves only one timer
            // running.
            Vars.time?.Dispose();
            Vars.time = new System.Timers.Timer(1);
            // AutoReset false makes each tick fire once; Time_Elapsed restarts the timer itself.
            Vars.time.AutoReset = false;
            Vars.time.Elapsed += Time_Elapsed;
            Vars.time.Start();
        }

        private void Time_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The first tick fires after 1 ms so a run starts at once; the interval then becomes
            // 3,600,000 ms (1 h), and every later tick repeats the full scan. Each tick starts the
            // next one, so no second 1 ms tick runs a scan beside the first.
            if (Vars.time.Interval == 1) Vars.time.Interval = 1 * 3600 * 1000;
            Vars.time.Start();
            DoWork2();
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so Ctrl+P reaches the form whichever control has focus.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.P)
            {
                FrmRemteIp f = new FrmRemteIp();
                f.ShowIpDele = new Action<string>(x =>
                {
                    lbIp.Text = x;
                    // The root is rebuilt from Vars.defaultRemoteIp, not from x, while the label
                    // shows x.
                    Vars.remoteRootDiretory = SetRemoteRootDiretory(Vars.defaultRemoteIp);
                });
                f.ShowDialog();
            }
        }



        private void 生成文件夹ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Help text that describes the three "wrong" folders files are moved into.
            string s = "(1)data_localwrong：将本地文件的file_md5与数据库对应的file_md5相比较，不一致的文件剪贴到指定文件夹;\r\n" +
                "(2)repeatwrong:进行接口排重file_md5的文件，已经存在的，进行转移;\r\n" +
                "(3)outwrong：本地文件与数据库比较，数据中库中没有的文件进行转移；" +
                "";
            MessageBox.Show(s);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            OpenFileDialog o = new OpenFileDialog();
            // If the dialog is cancelled, label7 keeps the earlier path, and that file's text is
            // read again below.
            if (DialogResult.OK== o.ShowDialog())
            {
                label7.Text = o.FileName;
            }
            if (File.Exists(label7.Text))
            {
                tbDotrtoryToTable.Text = File.ReadAllText(label7.Text)?.Trim();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.tbSelectFolder = new TextBox();
            this.panel1 = new Panel();
            this.label6 = new Label();
            this.lbIp = new Label();
            this.label5 = new Label();
            this.label1 = new Label();
            this.tbDotrtoryToTable = new WatermarkTextBox();
            this.lbM = new Label();
            this.label4 = new Label();
            this.lbN = new Label();
            this.button1 = new Button();
            this.label3 = new Label();
            this.menuStrip1 = new MenuStrip();
            this.说明ToolStripMenuItem = new ToolStripMenuItem();
            this.生成文件夹ToolStripMenuItem = new ToolStripMenuItem();
            this.panel2 = new Panel();
            this.tbContent = new TextBox();
            this.statusStrip1 = new StatusStrip();
            this.tsslInOut = new ToolStripStatusLabel();
            this.tsslUser = new ToolStripStatusLabel();
            this.panel3 = new Panel();
            this.button2 = new Button();
            this.label7 = new Label();
            this.panel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(25, 35);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "选择文件夹";
            // 
            // tbSelectFolder
            // 
            this.tbSelectFolder.Location = new Point(96, 26);
            this.tbSelectFolder.Name = "tbSelectFolder";
            this.tbSelectFolder.Size = new Size(326, 21);
            this.tbSelectFolder.TabIndex = 0;
            this.tbSelectFolder.MouseDoubleClick += new MouseEventHandler(this.textBox1_MouseDoubleClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.lbIp);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.lbM);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.lbN);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.tbSelectFolder);
            this.panel1.Controls.Add(this.menuStrip1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(553, 185);
            this.panel1.TabIndex = 5;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(509, 29);
            this.label6.Name = "label6";
            this.label6.Size = new Size(11, 12);
            this.label6.TabIndex = 14;
            this.label6.Text = "!";
            // 
            // lbIp
            // 
            this.lbIp.AutoSize = true;
            this.lbIp.Location = new Point(94, 149);
            this.lbIp.Name = "lbIp";
            this.lbIp.Size = new Size(41, 12);
            this.lbIp.TabIndex = 12;
            this.lbIp.Text = "label6";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 149);
            this.label5.Name = "label5";
            this.label5.Size = new Size(77, 12);
            this.label5.TabIndex = 11;
            this.label5.Text = "转移服务器：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 97);
            this.label1.Name = "label1";
            this.label1.Size = new Size(95, 12);
            this.label1.TabIndex = 10;
            this.label1.Text = "文件名=数据库名";
            // 
            // tbDotrtoryToTable
            // 
            this.tbDotrtoryToTable.Dock = DockStyle.Fill;
            this.tbDotrtoryToTable.Location = new Point(0, 0);
            this.tbDotrtoryToTable.Multiline = true;
            this.tbDotrtoryToTable.Name = "tbDotrtoryToTable";
            this.tbDotrtoryToTable.ScrollBars = ScrollBars.Both;
            this.tbDotrtoryToTable.Size = new Size(553, 167);
            this.tbDotrtoryToTable.TabIndex = 2;
            this.tbDotrtoryToTable.WatermarkText = null;
            // 
            // lbM
            // 
            this.lbM.AutoSize = true;
            this.lbM.Location = new Point(271, 58);
            this.lbM.Name = "lbM";
            this.lbM.Size = new Size(11, 12);
            this.lbM.TabIndex = 8;
            this.lbM.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(224, 58);
            this.label4.Name = "label4";
            this.label4.Size = new Size(11, 12);
            this.label4.TabIndex = 8;
            this.label4.Text = "/";
            // 
            // lbN
            // 
            this.lbN.AutoSize = true;
            this.lbN.Location = new Point(177, 58);
            this.lbN.Name = "lbN";
            this.lbN.Size = new Size(11, 12);
            this.lbN.TabIndex = 7;
            this.lbN.Text = "0";
            // 
            // button1
            // 
            this.button1.Location = new Point(96, 53);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "执行";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(75, 131);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0, 12);
            this.label3.TabIndex = 5;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.说明ToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(553, 25);
            this.menuStrip1.TabIndex = 13;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // 说明ToolStripMenuItem
            // 
            this.说明ToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.生成文件夹ToolStripMenuItem});
            this.说明ToolStripMenuItem.Name = "说明ToolStripMenuItem";
            this.说明ToolStripMenuItem.Size = new Size(44, 21);
            this.说明ToolStripMenuItem.Text = "说明";
            // 
            // 生成文件夹ToolStripMenuItem
            // 
            this.生成文件夹ToolStripMenuItem.Name = "生成文件夹ToolStripMenuItem";
            this.生成文件夹ToolStripMenuItem.Size = new Size(136, 22);
            this.生成文件夹ToolStripMenuItem.Text = "生成文件夹";
            this.生成文件夹ToolStripMenuItem.Click += new EventHandler(this.生成文件夹ToolStripMenuItem_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tbContent);
            this.panel2.Controls.Add(this.statusStrip1);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(0, 352);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(553, 133);
            this.panel2.TabIndex = 6;
            // 
            // tbContent
            // 
            this.tbContent.Dock = DockStyle.Fill;
            this.tbContent.Location = new Point(0, 0);
            this.tbContent.Multiline = true;
            this.tbContent.Name = "tbContent";
            this.tbContent.ScrollBars = ScrollBars.Both;
            this.tbContent.Size = new Size(553, 111);
            this.tbContent.TabIndex = 1;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.tsslInOut,
            this.tsslUser});
            this.statusStrip1.Location = new Point(0, 111);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(553, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tsslInOut
            // 
            this.tsslInOut.Name = "tsslInOut";
            this.tsslInOut.Size = new Size(59, 17);
            this.tsslInOut.Text = "tsslInOut";
            // 
            // tsslUser
            // 
            this.tsslUser.Name = "tsslUser";
            this.tsslUser.Size = new Size(54, 17);
            this.tsslUser.Text = "tsslUser";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.tbDotrtoryToTable);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(0, 185);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(553, 167);
            this.panel3.TabIndex = 7;
            // 
            // button2
            // 
            this.button2.Location = new Point(125, 92);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "指定文件";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(206, 103);
            this.label7.Name = "label7";
            this.label7.Size = new Size(0, 12);
            this.label7.TabIndex = 15;
            // 
            // Form1
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(553, 485);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "处理文件";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new EventHandler(this.Form1_Load);
            this.KeyDown += new KeyEventHandler(this.Form1_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
    #region 登录页面部分
    /// <summary>
    /// Login dialog: FrmLogin_Load tries MacLogin first, and button1 falls back to posting name and
    /// password to Vars.logUrl + "/login/pwd". Success sets Vars.user and closes the dialog with
    /// OK.
    /// </summary>
    public class FrmLogin : Form
    {
        public Action<string> ShowUsernameCallback;
        Label label1;
        TextBox tbName;
        Label label2;
        TextBox tbPwd;
        CheckBox checkBox1;
        Button button1;
        Label label3;

        Login log = new Login();
        IContainer components = null;
        public FrmLogin()
        {
            InitializeComponent();
            label3.Text = "正在自动登录，您可以稍侯一下...";
        }

        private void FrmLogin_Load(object sender, EventArgs e)
        {
            User u = log.MacLogin();
            if (!LoginStatus(u)) label3.Text = "自动登录不成功， 请输入用户名密码登录.";
            InitNamePwd();
        }

        /// <summary>
        /// 判断登录
        /// </summary>
        private bool LoginStatus(User u)
        {
            bool hasSuccess = false;
            // Success needs a user with a non-empty token and a role of at least 65536.
            if (u != null && u.token != null && u.token != "" && u.role >= 65536)
            {
                Vars.user = u;
                DialogResult = DialogResult.OK;
                hasSuccess = true;
            }
            // Vars.user is read only on success, because a failed call leaves it as it was.
            ShowUsernameCallback?.Invoke(hasSuccess?Vars.user.shortName:"");
            return hasSuccess;
        }
        /// <summary>
        /// 登录按钮
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string name = tbName.Text.Trim();
            string pwd = tbPwd.Text;
            string url = string.Format("{0}/login/pwd", Vars.logUrl);
            LoginPwd login = new LoginPwd();
            login.clientId = Vars.clientId;
            login.username = name;
            login.password = pwd;
         
            string loginJson = JsonConvert.SerializeObject(login);
            string result = Forms.PostResult(loginJson, url);
            User u = Forms.JsonToSingleT<User>(result);
            if (!LoginStatus(u)) label3.Text = "登录不成功， 请联系管理员";
            // An unreadable endsave.txt leaves Vars.endsave null; the remembered name and password
            // are cleared when the box is unchecked, even after a failed login.
            if (Vars.endsave == null) Vars.endsave = new EndSave();
            // The remembered values are held in plain text in memory; Form1_FormClosing protects
            // the password only when the state is saved.
            if (checkBox1.Checked)
            {
                Vars.endsave.name = name;
                Vars.endsave.password = pwd;
            }
            else
            {
                Vars.endsave.name = null;
                Vars.endsave.password = null;
            }

        }
        /// <summary>
        /// Reads the state that Form1.InitEndsave loaded; the box is checked only when both the
        /// name and the password are non-empty.
        /// </summary>
        private void InitNamePwd()
        {
            if (Vars.endsave != null)
            {
                tbName.Text = string.IsNullOrWhiteSpace(Vars.endsave.name) ? "" : Vars.endsave.name;
                tbPwd.Text = string.IsNullOrWhiteSpace(Vars.endsave.password) ? "" : Vars.endsave.password;
                if (!string.IsNullOrEmpty(tbName.Text) && !string.IsNullOrEmpty(tbPwd.Text)) checkBox1.Checked = true;
                else checkBox1.Checked = false;
            }

        }

        /// <summary>
        /// Releases the components container when disposing, then lets Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tbName = new TextBox();
            this.label2 = new Label();
            this.tbPwd = new TextBox();
            this.checkBox1 = new CheckBox();
            this.button1 = new Button();
            this.label3 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(44, 46);
            this.label1.Name = "label1";
            this.label1.Size = new Size(29, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "账户";
            // 
            // tbName
            // 
            this.tbName.Location = new Point(108, 43);
            this.tbName.Name = "tbName";
            this.tbName.Size = new Size(166, 21);
            this.tbName.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(44, 84);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "密码";
            // 
            // tbPwd
            // 
            this.tbPwd.Location = new Point(108, 81);
            this.tbPwd.Name = "tbPwd";
            this.tbPwd.PasswordChar = '*';
            this.tbPwd.Size = new Size(166, 21);
            this.tbPwd.TabIndex = 1;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(108, 118);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(72, 16);
            this.checkBox1.TabIndex = 2;
            this.checkBox1.Text = "保存密码";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new Point(108, 140);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "登录";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(106, 181);
            this.label3.Name = "label3";
            this.label3.Size = new Size(41, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "label3";
            // 
            // FrmLogin
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(344, 221);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.tbPwd);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.label1);
            this.Name = "FrmLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FrmLogin";
            this.Load += new EventHandler(this.FrmLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    #endregion



}
