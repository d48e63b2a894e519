/*
 * Three string properties for a client id, a password and a username, each null until assigned.
 */
namespace FileOnService.Models
{
    class LoginPwd
    {
        public string clientId
        {
            get; set;
        }
        public string password
        {
            get; set;
        }
        public string username
        {
            get; set;
        }
    }
}
