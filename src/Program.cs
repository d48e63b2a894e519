/*
 * Configures the shared Vars and then runs Form1 on the single STA UI thread until it closes. The
 * overrides happen before any form exists, so every form reads the configured addresses.
 */
using FileOnService.Defines;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace FileOnService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：App.config 中给出的地址取代 Vars 中的默认值。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Each key is read on its own. A key that is present with an empty value is not null,
            // so it replaces the default with an empty string.
            var settings = ConfigurationManager.AppSettings;
            Vars.inUrl = settings["inUrl"] ?? Vars.inUrl;
            Vars.outUrl = settings["outUrl"] ?? Vars.outUrl;
            Vars.logUrl = settings["logUrl"] ?? Vars.logUrl;
            Vars.defaultRemoteIp = settings["defaultRemoteIp"] ?? Vars.defaultRemoteIp;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
