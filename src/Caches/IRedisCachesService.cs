using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Caches
{
    /// <summary>
    /// Redis 缓存服务
    /// </summary>
    public interface IRedisCachesService
    {
        /// <summary>
        /// 读取缓存，键不存在时返回 defaultValue
        /// </summary>
        Task<T> StringGetAsync<T>(string key, T defaultValue);

        /// <summary>
        /// 写入缓存，expirySeconds 秒后过期；replace 为 false 时只写入不存在的键
        /// </summary>
        Task<bool> StringAddAsync<T>(string key, T value, int expirySeconds, bool replace);
    }
}
