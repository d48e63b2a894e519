/*
 * Holds two shared patterns: six digits then 'seekerfiles', capturing the last four as 'date', and
 * names ending in 'wrong'.
 */
namespace FileOnService.Defines
{
    class RegexMatch
    {
        //判断seekerfiles文件夹
        public static System.Text.RegularExpressions.Regex regexSeekerfiles = new System.Text.RegularExpressions.Regex(@"^\d{2}(?<date>\d{4})seekerfiles$");
        //误放文件夹
        public static System.Text.RegularExpressions.Regex regexWrongDiretory = new System.Text.RegularExpressions.Regex(@".*?wrong$");
    }
}
