/*
 * Reads the user credentials sent in the "ServiceUserInfo" request header. The header holds base64
 * data, which is decrypted with AES using the base64 key from the ServiceUserInfoKey app setting
 * and then parsed as a User from UTF-8 JSON.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Top.Service.Common.Entities;

namespace Top.Service.Common.Entities
{
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}

namespace Top.Service.Common.Header
{
    public static class ServiceUserInfo
    {
        public static User DecryptInfo()
        {
            byte[] info = Convert.FromBase64String(HttpContext.Current.Request.Headers["ServiceUserInfo"]);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["ServiceUserInfoKey"]);
                // The first 16 bytes of the decoded header are the IV.
                aes.IV = info.Take(16).ToArray();
                // Only the bytes after the IV are decrypted, using Aes's default mode and padding,
                // and those settings must match the ones used for encryption.
                byte[] json = aes.CreateDecryptor().TransformFinalBlock(info, 16, info.Length - 16);
                return JsonConvert.DeserializeObject<User>(Encoding.UTF8.GetString(json));
            }
        }
    }
}
