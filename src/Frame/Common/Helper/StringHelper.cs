using System.Text.Encodings.Web;
using System.Text.Json;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// 字符串帮助类
    /// </summary>
    public static class StringHelper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// 序列化为 JSON
        /// </summary>
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, options);
        }
    }
}
