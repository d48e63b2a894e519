using System.Diagnostics;

namespace FileOnService.Models
{
    /// <summary>
    /// 连接局域网共享文件夹
    /// </summary>
    class FileShare
    {
        /// <summary>
        /// Runs "net use" with the given credentials; true when it exits with 0.
        /// </summary>
        public static bool connectState(string path, string userName, string password)
        {
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = "net";
                    proc.StartInfo.Arguments = $"use \"{path}\" {password} /user:{userName}";
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.Start();
                    proc.WaitForExit();
                    return proc.ExitCode == 0;
                }
            }
            catch { return false; }
        }
    }
}
