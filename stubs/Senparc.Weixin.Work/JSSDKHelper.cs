// Stand-in for the Senparc.Weixin.Work package: the platform's JS-SDK signature.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Senparc.Weixin.Work.Helpers
{
    public static class JSSDKHelper
    {
        public static string GetNoncestr()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static long GetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Lower-case hex SHA-1 of jsapi_ticket=TICKET&amp;noncestr=NONCE&amp;timestamp=TIME&amp;url=URL
        /// </summary>
        public static string GetSignature(string ticket, string noncestr, long timestamp, string url)
        {
            string text = $"jsapi_ticket={ticket}&noncestr={noncestr}&timestamp={timestamp}&url={url}";
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
