using System.IO;
using System.Text.Json;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// 配置文件帮助类
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// 读取 JSON 配置文件，路径相对于工作目录
        /// </summary>
        public T Reader<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
        }
    }
}
