/*
 * Flat user record that combines identity, role, token, address and icon with a success flag and a
 * message.
 */
namespace FileOnService.Models
{
    class User
    {
        public string user_id { get; set; }
        public string nickname { get; set; }

        public int role { get; set; }
        public string shortName { get; set; }

        public string oid { get; set; }
        public string token { get; set; }
        public string ip { get; set; }
        public string icon { get; set; }

        public string message { get; set; }

        public string grantType { get; set; }
        /// <summary>
        /// Stays false until assigned.
        /// </summary>
        public bool success { get; set; }
        public string product { get; set; }
    }
}
