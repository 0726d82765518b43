/*
 * Keeps cache entries in Redis as JSON strings. Writes serialize with StringHelper and always
 * carry an expiry, while reads deserialize with default System.Text.Json options or fall back to
 * the caller's default when the key is absent.
 */
using NormeLor.Frame.Core.Common.Helper;
using StackExchange.Redis;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.Caches
{
    /// <summary>
    /// Redis 缓存服务，值以 JSON 保存
    /// </summary>
    public class RedisCachesService : IRedisCachesService
    {
        private readonly IDatabase database;

        /// <param name="connectionString">如 localhost:6379</param>
        public RedisCachesService(string connectionString)
        {
            database = ConnectionMultiplexer.Connect(connectionString).GetDatabase();
        }

        public async Task<T> StringGetAsync<T>(string key, T defaultValue)
        {
            RedisValue value = await database.StringGetAsync(key);
            return value.HasValue ? JsonSerializer.Deserialize<T>(value.ToString()) : defaultValue;
        }

        public async Task<bool> StringAddAsync<T>(string key, T value, int expirySeconds, bool replace)
        {
            // A lifetime that is already over stores nothing.
            if (expirySeconds <= 0)
            {
                return false;
            }
            // With replace false the set uses When.NotExists, so an existing key keeps its value
            // and its expiry, and the call returns false.
            return await database.StringSetAsync(key, StringHelper.Serialize(value), TimeSpan.FromSeconds(expirySeconds), replace ? When.Always : When.NotExists);
        }
    }
}
