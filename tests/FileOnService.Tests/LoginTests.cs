using FileOnService.Defines;
using FileOnService.Handlers;
using FileOnService.Models;
using System.Windows.Forms;
using Xunit;

namespace FileOnService.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// mac is empty by default, so only MacLoginFindsThisMachine gives the first user this
        /// machine's address.
        /// </summary>
        static object Data(string mac = "") => new
        {
            users = new[] { Stand.User("zhangsan", 65536, mac), Stand.User("guest", 65535) },
            tables = new { rec_cb_zs_2412 = new object[0], rec_cb_ls_2501 = new object[0], user_log = new object[0] },
            md5 = new string[0],
        };

        [Fact]
        public void ProbeTakesInnerThenOuterAddress()
        {
            Stand.Serve(Data());
            var label = new ToolStripStatusLabel();
            Forms.SetInOutUrl(label);
            Assert.Equal("内网", label.Text);
            Vars.inUrl = "http://127.0.0.2";
            Forms.SetInOutUrl(label);
            Assert.Equal("外网", label.Text);
            Vars.outUrl = "http://127.0.0.2";
            Forms.SetInOutUrl(label);
            Assert.Equal("内外网不能用", label.Text);
        }

        /// <summary>
        /// Fills FrmLogin's private fields by reflection and calls its OK handler directly, without
        /// showing the form. Whatever the form passes to the username callback comes back through
        /// shown.
        /// </summary>
        static FrmLogin SignIn(string name, string password, bool save, out string shown)
        {
            string s = null;
            var login = new FrmLogin { ShowUsernameCallback = x => s = x };
            Stand.Field<TextBox>(login, "tbName").Text = name;
            Stand.Field<TextBox>(login, "tbPwd").Text = password;
            Stand.Field<CheckBox>(login, "checkBox1").Checked = save;
            Stand.Call(login, "button1_Click", null, null);
            shown = s;
            return login;
        }

        [Fact]
        public void PasswordLoginAcceptsUserAndRemembersHim()
        {
            Stand.Serve(Data());
            // An endsave.txt that does not parse leaves no saved settings.
            System.Environment.CurrentDirectory = Stand.TempDir();
            System.IO.File.WriteAllText(Vars.endSavePath, "");
            Stand.Call(new FileOnService.Form1(), "InitEndsave");
            // Cleared so that the assertions see only the user from this sign-in.
            Vars.user = null;
            var login = SignIn("zhangsan", "pw-zhangsan", true, out string shown);
            Assert.Equal(DialogResult.OK, login.DialogResult);
            Assert.Equal("zh", Vars.user.shortName);
            Assert.Equal("zh", shown);
            Assert.Equal("zhangsan", Vars.endsave.name);
            Assert.Equal("pw-zhangsan", Vars.endsave.password);
        }

        [Theory]
        [InlineData("zhangsan", "wrong")]
        [InlineData("guest", "pw-guest")]
        public void WrongPasswordOrLowRoleIsRefused(string name, string password)
        {
            Stand.Serve(Data());
            Vars.user = null;
            var login = SignIn(name, password, false, out string shown);
            Assert.NotEqual(DialogResult.OK, login.DialogResult);
            Assert.Null(Vars.user);
            Assert.Equal("", shown);
            Assert.Equal("登录不成功， 请联系管理员", Stand.Field<Label>(login, "label3").Text);
            Assert.Null(Vars.endsave.name);
        }

        [Fact]
        public void MacLoginFindsThisMachine()
        {
            // GetMac must give six upper-case hex pairs joined by ':', the form the
            // System.Management stub produces, so the same string can be stored as the user's mac.
            string mac = new Login().GetMac();
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", mac);
            Stand.Serve(Data(mac));
            User user = new Login().MacLogin();
            Assert.True(user.success);
            Assert.Equal("zh", user.shortName);
            Assert.NotEmpty(user.token);
        }

        [Fact]
        public void TableListHoldsRecCbTablesOnly()
        {
            Stand.Serve(Data());
            Assert.Equal(new[] { "rec_cb_zs_2412", "rec_cb_ls_2501" }, Forms.GetAllUserTables(Vars.baseUrl + Vars.allTableUrl));
        }
    }
}
