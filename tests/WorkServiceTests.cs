/*
 * Integration tests that run the token and message services against Redis on localhost:6379 and
 * the chat server. They check which calls reach the server every time and which reuse a cached
 * value, how platform errors come back as failed results, and how the IsToken setting answers
 * every token call with a marker. Each test gets new services through the constructor, while the
 * Redis cache service is shared.
 */
using Microsoft.Extensions.Logging.Abstractions;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.WeiXin.Work.Implementation;
using NormeLor.Service.Plugin.WeiXin.Work.Model;
using Senparc.Weixin.Work.Helpers;
using StackExchange.Redis;
using Xunit;

// Some tests change the working directory to read their own settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeLor.Service.Plugin.WeiXin.Work.Tests
{
    /// <summary>
    /// 各任务的测试，针对 stubs/start.sh 启动的 Redis 与企业微信接口替身
    /// </summary>
    public class WorkServiceTests
    {
        private const string Url = "https://example.com/page";
        /// <summary>
        /// A raw connection used only to delete cache keys and read their time to live, without the
        /// JSON layer of RedisCachesService.
        /// </summary>
        private static readonly IDatabase redis = ConnectionMultiplexer.Connect("localhost:6379").GetDatabase();
        private static readonly IRedisCachesService redisCachesService = new RedisCachesService("localhost:6379");
        private readonly WorkTokenService workTokenService = new WorkTokenService(NullLoggerFactory.Instance, redisCachesService);
        private readonly WorkMessageService workMessageService;
        private readonly WxWorkConfig config;

        public WorkServiceTests()
        {
            // Built in the constructor because its initializer would need workTokenService, an
            // instance field that field initializers cannot reference.
            workMessageService = new WorkMessageService(NullLoggerFactory.Instance, redisCachesService, workTokenService);
            // Read from the working directory when each test instance is built; the asserts
            // compare against the corpid and Agentid it holds.
            config = workTokenService.ReadConfig();
        }

        [Fact]
        public void AccessTokenIsFetchedFreshEachTime()
        {
            ResultBaseModel first = workTokenService.ShowAccessToken();
            ResultBaseModel second = workTokenService.ShowAccessToken(config.corpid, config.corpsecret);
            Assert.True(first.Success && second.Success);
            // Id carries the expires_in seconds the server sends.
            Assert.Equal(7200, first.Id);
            // Two direct fetches give different tokens, which shows neither call reads the cache.
            Assert.NotEqual(first.Code, second.Code);
            // A wrong secret comes back as Success false with the server's errmsg in Msg, not as
            // an exception.
            ResultBaseModel refused = workTokenService.ShowAccessToken(config.corpid, "wrong-secret");
            Assert.False(refused.Success);
            Assert.Equal("invalid credential", refused.Msg);
        }

        [Fact]
        public async Task AccessTokenIsStoredOnAMissThenReused()
        {
            string key = $"ShowAccessToken-{config.corpid}-{config.Agentid}";
            // Deleting the key first forces a miss, so the first call must fetch and store.
            await redis.KeyDeleteAsync(key);
            ResultBaseModel stored = await workTokenService.ShowAccessTokenRedisAsync();
            // The overload taking the settings must hit the same key, since reused.Code has to
            // equal stored.Code.
            ResultBaseModel reused = await workTokenService.ShowAccessTokenRedisAsync(config);
            Assert.True(stored.Success);
            Assert.Equal(stored.Code, reused.Code);
            // The remaining lifetime must lie between 7190 and 7195 seconds, below the 7200 the
            // server grants, so the cached token runs out before the server's.
            Assert.InRange((await redis.KeyTimeToLiveAsync(key)).Value.TotalSeconds, 7190, 7195);
        }

        [Fact]
        public async Task CorpTicketIsCachedWhileAFreshFetchGetsANewOne()
        {
            await redis.KeyDeleteAsync($"ShowJsapiTicket-{config.corpid}-{config.Agentid}");
            ResultBaseModel cached = await workTokenService.ShowJsapiTicketRedisAsync("");
            ResultBaseModel again = await workTokenService.ShowJsapiTicketRedisAsync("");
            ResultBaseModel fresh = await workTokenService.ShowJsapiTicketAsync("");
            Assert.True(cached.Success && fresh.Success);
            Assert.Equal(cached.Code, again.Code);
            // The server hands out a new ticket per request, so a fresh ticket that differs from
            // the cached one shows that ShowJsapiTicketAsync bypasses the cache.
            Assert.NotEqual(cached.Code, fresh.Code);
            // An unknown token yields invalid access_token, which shows a given token is sent as
            // passed rather than replaced.
            ResultBaseModel refused = await workTokenService.ShowJsapiTicketAsync("not-a-token");
            Assert.False(refused.Success);
            Assert.Equal("invalid access_token", refused.Msg);
        }

        [Fact]
        public async Task AgentTicketIsFetchedEachTime()
        {
            ResultBaseModel first = await workTokenService.ShowJsapiAgentTicketAsync("");
            ResultBaseModel second = await workTokenService.ShowJsapiAgentTicketAsync("");
            Assert.True(first.Success && second.Success);
            // Consecutive calls give different tickets, so the agent ticket is not served from a
            // cache.
            Assert.NotEqual(first.Code, second.Code);
            ResultBaseModel refused = await workTokenService.ShowJsapiAgentTicketAsync("not-a-token");
            Assert.False(refused.Success);
            Assert.Equal("invalid access_token", refused.Msg);
        }

        [Fact]
        public async Task JsSdkIsSignedWithTheCachedCorpTicket()
        {
            // Reads the cached corp ticket first, so the recomputed signature below can use the
            // same ticket the SDK call signed with.
            string ticket = (await workTokenService.ShowJsapiTicketRedisAsync("")).Code;
            WxInfoJsSdk jsSdk = await workTokenService.ShowWxWorkJsSdkAsync(Url, new[] { "a", "b" }, "");
            Assert.True(jsSdk.Succes);
            Assert.Equal(config.corpid, jsSdk.AppId);
            Assert.Equal("'a','b'", jsSdk.JsApiList);
            // Recomputing from the returned NonceStr and Timestamp with the same URL must give the
            // same signature.
            Assert.Equal(Signature(ticket, jsSdk), jsSdk.Signature);
        }

        [Fact]
        public async Task AgentJsSdkIsSignedWithAFetchedOrAGivenTicket()
        {
            WxInfoJsSdk fetched = await workTokenService.ShowWxWorkJsAgentSdkAsync(Url, new[] { "a" }, "");
            // A non-empty third argument is taken as the ticket itself, as the signature check
            // below confirms.
            WxInfoJsSdk given = await workTokenService.ShowWxWorkJsAgentSdkAsync(Url, new string[0], "given-ticket");
            Assert.True(fetched.Succes && given.Succes);
            // The fetched agent ticket is not known here, so only the 40-hex-digit SHA-1 shape is
            // checked.
            Assert.Matches("^[0-9a-f]{40}$", fetched.Signature);
            Assert.Equal(Signature("given-ticket", given), given.Signature);
            Assert.Equal("", given.JsApiList);
        }

        [Fact]
        public async Task ChatIsCreatedUnderItsChatid()
        {
            // A random chatid per run avoids the server's chatid already exists error for chats
            // kept from earlier runs.
            string chatid = Guid.NewGuid().ToString("N");
            ResultBaseModel result = await workMessageService.AppchatCreateAsync("", new WxWorkMessageAppchat { name = "群", owner = "lisi", userlist = new List<string> { "zhangsan", "lisi" }, chatid = chatid });
            Assert.True(result.Success);
            Assert.Equal(chatid, result.Code);
        }

        [Fact]
        public async Task ChatIsUpdated()
        {
            // Adds wangwu to and removes lisi from a fresh two-member chat made by NewChatAsync.
            ResultBaseModel result = await workMessageService.AppchatUpdateAsync("", new WxWorkMessageAppchatUpdate { chatid = await NewChatAsync(), name = "新群", add_user_list = new List<string> { "wangwu" }, del_user_list = new List<string> { "lisi" } });
            Assert.True(result.Success);
        }

        [Fact]
        public async Task TextMessageIsSent()
        {
            var message = new WxWorkMessageAppchatTextMessage { chatid = await NewChatAsync(), content = "你好" };
            Assert.True((await workMessageService.AppchatSentMessageAsync("", message)).Success);
        }

        [Fact]
        public async Task CardMessageIsSent()
        {
            var message = new WxWorkMessageAppchatCardMessage { chatid = await NewChatAsync(), title = "通知", description = "内容", url = Url, btntxt = "详情" };
            Assert.True((await workMessageService.AppchatSentMessageAsync("", message)).Success);
        }

        [Fact]
        public async Task JsonMessageIsSent()
        {
            // Doubled braces are literal braces in the interpolated string, so the body is a
            // complete text message with chatid, msgtype and text.content.
            string json = $"{{\"chatid\":\"{await NewChatAsync()}\",\"msgtype\":\"text\",\"text\":{{\"content\":\"hi\"}}}}";
            Assert.True((await workMessageService.AppchatSentMessageAsync("", json)).Success);
        }

        [Fact]
        public async Task PlatformErrorReachesTheCallerAsFailure()
        {
            // One member is below the server's minimum of two, so no chat is made and Code stays
            // null.
            ResultBaseModel create = await workMessageService.AppchatCreateAsync("", new WxWorkMessageAppchat { name = "群", userlist = new List<string> { "zhangsan" } });
            // no-such-chat was never created, so update and send both get chat does not exist.
            ResultBaseModel update = await workMessageService.AppchatUpdateAsync("", new WxWorkMessageAppchatUpdate { chatid = "no-such-chat" });
            ResultBaseModel send = await workMessageService.AppchatSentMessageAsync("", new WxWorkMessageAppchatTextMessage { chatid = "no-such-chat", content = "hi" });
            Assert.False(create.Success || update.Success || send.Success);
            Assert.Null(create.Code);
            Assert.Equal("a chat needs at least 2 members", create.Msg);
            Assert.Equal("chat does not exist", update.Msg);
            Assert.Equal("chat does not exist", send.Msg);
        }

        [Fact]
        public async Task GivenTokenIsUsedAsItIs()
        {
            // A token from a direct fetch is accepted when passed in, while an unknown one makes
            // the send fail with invalid access_token.
            string token = workTokenService.ShowAccessToken().Code;
            Assert.True((await workTokenService.ShowJsapiTicketAsync(token)).Success);
            ResultBaseModel send = await workMessageService.AppchatSentMessageAsync("not-a-token", new WxWorkMessageAppchatTextMessage { chatid = await NewChatAsync(), content = "hi" });
            Assert.False(send.Success);
            Assert.Equal("invalid access_token", send.Msg);
        }

        [Fact]
        public async Task IsTokenAnswersTheMarkerWithoutAsking()
        {
            // A corpid the server would reject, so the successes below point to the IsToken
            // shortcut rather than to a request.
            string settings = "{\"corpid\":\"unknown-corp\",\"corpsecret\":\"x\",\"Agentid\":\"1\",\"IsToken\":true}";
            // The service is built while the working directory holds these settings and is used
            // after the directory is restored, so it must read them when constructed.
            var service = InFolder(settings, () => new WorkTokenService(NullLoggerFactory.Instance, redisCachesService));
            foreach (ResultBaseModel result in new[] { service.ShowAccessToken(), service.ShowAccessToken("unknown-corp", "x"), await service.ShowAccessTokenRedisAsync(), await service.ShowJsapiTicketAsync(""), await service.ShowJsapiAgentTicketAsync("") })
            {
                Assert.True(result.Success);
                Assert.Equal("IsAuthorize==True", result.Code);
            }
        }

        [Fact]
        public void SettingsAreReadOrDefaultWhenMissing()
        {
            Assert.Equal("1000002", config.Agentid);
            // With no config folder the settings come back unset (corpid null, IsToken false)
            // instead of throwing.
            WxWorkConfig missing = InFolder(null, workTokenService.ReadConfig);
            Assert.Null(missing.corpid);
            Assert.False(missing.IsToken);
        }

        private async Task<string> NewChatAsync()
        {
            // No chatid is given, so the server generates one; it comes back in Code.
            return (await workMessageService.AppchatCreateAsync("", new WxWorkMessageAppchat { name = "群", userlist = new List<string> { "zhangsan", "lisi" } })).Code;
        }

        private static string Signature(string ticket, WxInfoJsSdk jsSdk)
        {
            // Timestamp travels as a string and is parsed back to the long that GetSignature
            // takes.
            return JSSDKHelper.GetSignature(ticket, jsSdk.NonceStr, long.Parse(jsSdk.Timestamp), Url);
        }

        /// <summary>
        /// Runs in a folder of its own, with these settings (none when null).
        /// </summary>
        private static T InFolder<T>(string settings, Func<T> run)
        {
            // A new empty temporary folder on each call, so one call's settings do not show up in
            // another.
            string folder = Directory.CreateTempSubdirectory().FullName, previous = Directory.GetCurrentDirectory();
            if (settings != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, "config"));
                File.WriteAllText(Path.Combine(folder, "config", "WeiXinWork.json"), settings);
            }
            Directory.SetCurrentDirectory(folder);
            try
            {
                return run();
            }
            finally
            {
                // Restored in finally so a throwing run does not leave later tests reading from
                // the temporary folder.
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
