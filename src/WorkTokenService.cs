/*
 * Obtains the WeChat Work access token, the JS-API ticket and the agent JS-API ticket, and builds
 * signed JS-SDK configuration from a ticket. The constructor reads config/WeiXinWork.json into
 * Config. Its corpid and corpsecret drive the token request, and its IsToken flag makes each
 * private fetcher return a fixed successful result without any HTTP call. The Redis-backed methods
 * build a key from corpid and Agentid. On a cache miss they call the private fetchers and store
 * only successful results, using a lifetime five less than the one reported. Ticket requests need
 * an access token, and when none is given the cached one is fetched first.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Plugin.Models.WeiXin;
using Senparc.Weixin.Work.Entities;
using NormeLor.Service.Plugin.Caches;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Work.Implementation
{
    /// <summary>
    /// 企业微信验证
    /// </summary>
    public class WorkTokenService : ServiceBase, IWorkTokenService
    {
        /// <summary>
        /// Loaded once at construction. The private fetchers read IsToken from here, even when
        /// ShowAccessTokenRedisAsync is given a different config.
        /// </summary>
        private readonly WxWorkConfig Config;
        private readonly IRedisCachesService redisCachesService;
        private readonly ILogger _logger;
        public WorkTokenService(ILoggerFactory loggerFactory, IRedisCachesService _redisCachesService)
        {
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<WorkTokenService>();
            Config = ReadConfig();
        }


        /// <summary>
        /// 获取Access Token
        /// </summary>
        /// <returns></returns>
        public ResultBaseModel ShowAccessToken()
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            // Unlike the Redis variant, this always goes through AccessToken with no cache. An
            // exception is logged and a fresh, unpopulated result is returned.
            try
            {
                resultBaseModel = AccessToken(Config.corpid, Config.corpsecret);
            }
            catch (Exception ex)
            {
                _logger.LogError("ShowAccessToken:" + ex.Message);
                resultBaseModel = new ResultBaseModel();
            }
            return resultBaseModel;
        }

        /// <summary>
        /// 获取Access Token
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync()
        {
            // Uses the configuration loaded at construction, so the cache key uses this service's
            // own corpid and Agentid.
            return await ShowAccessTokenRedisAsync(this.Config);

        }


        /// <summary>
        /// 获取Access Token
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowAccessTokenRedisAsync(WxWorkConfig workConfig)
        {

            // The key includes corpid and Agentid but not the secret, so two configs with the same
            // pair share one cached token. For example, corpid A with Agentid 7 gives
            // ShowAccessToken-A-7.
            string redisKey = "ShowAccessToken" + "-" + workConfig.corpid + "-" + workConfig.Agentid;
            // A null read is treated as a miss. The whole ResultBaseModel is cached, so Code, Id
            // and Msg come back as they were stored.
            ResultBaseModel resultBaseModel = await redisCachesService.StringGetAsync<ResultBaseModel>(redisKey, null);
            if (resultBaseModel == null)
            {
                resultBaseModel = AccessToken(workConfig.corpid, workConfig.corpsecret);
                if (resultBaseModel.Success)
                {
                    // Only successes are stored, so a failed fetch is tried again on the next
                    // call. Id holds the reported lifetime, so a token reported with 7200 is
                    // stored with 7195.
                    await redisCachesService.StringAddAsync(redisKey, resultBaseModel, resultBaseModel.Id - 5, true);
                }
            }
            return resultBaseModel;
        }


        /// <summary>
        /// 获取Access Token
        /// </summary>
        /// <returns></returns>
        public ResultBaseModel ShowAccessToken(string Corpid, string Corpsecret)
        {
            // Fetches for any corpid and secret without the cache; IsToken still comes from this
            // service's Config.
            return AccessToken(Corpid, Corpsecret);
        }

        /// <summary>
        /// 获取ShowJsapiTicket Redis
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowJsapiTicketRedisAsync(string accessToken)
        {
            // The key depends only on this service's corpid and Agentid, not on accessToken. A
            // cached ticket is therefore returned whatever token is passed.
            string redisKey = "ShowJsapiTicket" + "-" + this.Config.corpid + "-" + this.Config.Agentid;
            ResultBaseModel resultBaseModel = await redisCachesService.StringGetAsync<ResultBaseModel>(redisKey, null);
            if (resultBaseModel == null)
            {
                // On a miss the ticket is fetched with the given token, or with the cached access
                // token when the given one is empty.
                resultBaseModel = await ShowJsapiTicketAsync(accessToken);
                if (resultBaseModel.Success)
                {
                    await redisCachesService.StringAddAsync(redisKey, resultBaseModel, resultBaseModel.Id - 5, true);
                }
            }
            return resultBaseModel;

        }
        /// <summary>
        /// 获取ShowJsapiTicket
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowJsapiTicketAsync(string accessToken)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            if (string.IsNullOrEmpty(accessToken))
            {
                var resultBaseModelAccssToken = await ShowAccessTokenRedisAsync();
                if (resultBaseModelAccssToken.Success)
                {
                    accessToken = resultBaseModelAccssToken.Code;
                }
            }
            // If no token was given and the cached lookup failed, the untouched result is returned
            // without calling the ticket endpoint, and Success is not set on this path.
            if (string.IsNullOrEmpty(accessToken))
            {
                return resultBaseModel;
            }
            resultBaseModel = JsapiTicket(accessToken);
            return resultBaseModel;
        }

        /// <summary>
        /// 获取ShowJsapiAgentTicketAsync
        /// </summary>
        /// <returns></returns>
        public async Task<ResultBaseModel> ShowJsapiAgentTicketAsync(string accessToken)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            if (string.IsNullOrEmpty(accessToken))
            {
                var resultBaseModelAccssToken = await ShowAccessTokenRedisAsync();
                if (resultBaseModelAccssToken.Success)
                {
                    accessToken = resultBaseModelAccssToken.Code;
                }
            }
            if (string.IsNullOrEmpty(accessToken))
            {
                return resultBaseModel;
            }
            // Uses the same token fallback as ShowJsapiTicketAsync, but for the agent ticket. It
            // has no cache of its own, so every call reaches JsapiAgentTicket.
            resultBaseModel = JsapiAgentTicket(accessToken);
            return resultBaseModel;
        }



        /// <summary>
        /// 获取Access token
        /// </summary>
        /// <param name="Corpid">企业ID</param>
        /// <param name="Corpsecret">应用的凭证密钥</param>
        /// <returns></returns>
        private ResultBaseModel AccessToken(string Corpid, string Corpsecret)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            // When IsToken is set, no request is made. The result is marked successful with Id
            // 7200 and a fixed Code string in place of a token from the platform.
            if (!Config.IsToken)
            {
                // The id and secret go into the query string, and the request is sent as a POST
                // with no body.
                string url = $"https://qyapi.weixin.qq.com/cgi-bin/gettoken?corpid={Corpid}&corpsecret={Corpsecret}";
                try
                {
                    AccessTokenResult accessTokenResult = WebNewHelper.HttpClientPost<AccessTokenResult>(url, null, null, "application/json");
                    // The platform refuses with a non-zero errcode (a wrong corpid or secret, say):
                    // Success stays false and Msg holds its errmsg.
                    if (accessTokenResult.errcode != 0)
                    {
                        resultBaseModel.Msg = accessTokenResult.errmsg;
                        return resultBaseModel;
                    }
                    resultBaseModel.Code = accessTokenResult.access_token;
                    // Id carries expires_in, which the caching callers use for the entry lifetime.
                    // Msg holds the expiry as local time: expires_in 7200 at 10:00:00 gives
                    // 12:00:00 that day.
                    resultBaseModel.Id = accessTokenResult.expires_in;
                    resultBaseModel.Msg = DateTime.Now.AddSeconds(accessTokenResult.expires_in).ToString("yyyy-MM-dd HH:mm:ss");
                    resultBaseModel.Success = true;
                }
                catch (Exception ex)
                {
                    // After an exception the result has nothing set beyond what a new
                    // ResultBaseModel holds; the message is only logged.
                    _logger.LogError(ex.Message);
                    return resultBaseModel;
                }
            }
            else
            {
                resultBaseModel.Success = true;
                resultBaseModel.Id = 7200;
                resultBaseModel.Code = "IsAuthorize==True";
            }

            return resultBaseModel;
        }

        /// <summary>
        /// 获取JsapiTicket
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        private ResultBaseModel JsapiTicket(string accessToken)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            if (!Config.IsToken)
            {
                JsApiTicketResult jsApiTicketResult;
                // Requests the corp-level jsapi ticket, which ShowWxWorkJsSdkAsync signs into the
                // page config through the Redis lookup.
                string url = $"https://qyapi.weixin.qq.com/cgi-bin/get_jsapi_ticket?access_token={accessToken}";
                try
                {
                    jsApiTicketResult = WebNewHelper.HttpClientPost<JsApiTicketResult>(url, null, null, "application/json");

                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                    return resultBaseModel;
                }
                // The errcode check sits outside the try, so only the request itself is inside the
                // catch. A refusal sets Msg to errmsg and leaves Success unset.
                if (jsApiTicketResult.errcode != 0)
                {
                    resultBaseModel.Msg = jsApiTicketResult.errmsg;
                    return resultBaseModel;
                }
                resultBaseModel.Code = jsApiTicketResult.ticket;
                resultBaseModel.Id = jsApiTicketResult.expires_in;
                resultBaseModel.Msg = DateTime.Now.AddSeconds(jsApiTicketResult.expires_in).ToString("yyyy-MM-dd HH:mm:ss");
                resultBaseModel.Success = true;
            }
            else
            {
                resultBaseModel.Success = true;
                resultBaseModel.Id = 7200;
                resultBaseModel.Code = "IsAuthorize==True";
            }

            return resultBaseModel;
        }

        /// <summary>
        /// 获取JsapiAgentTicket
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        private ResultBaseModel JsapiAgentTicket(string accessToken)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            if (!Config.IsToken)
            {
                JsApiTicketResult jsApiTicketResult = null;
                // type=agent_config asks for the agent-level ticket, which
                // ShowWxWorkJsAgentSdkAsync uses.
                string url = $"https://qyapi.weixin.qq.com/cgi-bin/ticket/get?access_token={accessToken}&type=agent_config";
                try
                {
                    // WebBaseTHelper returns a wrapper that reports transport success apart from
                    // the body. The wrapper, its Success, its Value and errcode 0 are therefore
                    // all checked together.
                    var response = WebBaseTHelper.HttpClientPost<JsApiTicketResult>(url, null, null, "application/json");
                    if (response != null && response.Success && response.Value != null && response.Value.errcode == 0)
                    {
                        jsApiTicketResult = response.Value;
                    }
                    else
                    {
                        // Msg carries the platform's or the helper's error text, so a failed fetch
                        // still says why even though Success stays false.
                        resultBaseModel.Msg = response?.Value?.errmsg ?? response?.Msg;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message);
                    return resultBaseModel;
                }

                // jsApiTicketResult stays null on any failure path, so Success is set only when a
                // response body with errcode 0 arrived.
                if (jsApiTicketResult != null)
                {
                    resultBaseModel.Code = jsApiTicketResult.ticket;
                    resultBaseModel.Id = jsApiTicketResult.expires_in;
                    resultBaseModel.Msg = DateTime.Now.AddSeconds(jsApiTicketResult.expires_in).ToString("yyyy-MM-dd HH:mm:ss");
                    resultBaseModel.Success = true;
                }

            }
            else
            {
                resultBaseModel.Success = true;
                resultBaseModel.Id = 7200;
                resultBaseModel.Code = "IsAuthorize==True";
            }

            return resultBaseModel;
        }


        /// <summary>
        /// 返回WxWork Js-Sdk
        /// </summary>
        /// <param name="url">当前网页的URL，不包含#及其后面部分 </param>
        /// <param name="jsApiList">需要使用的JS接口列表</param>
        /// <param name="token">JsapiTicket，为空时自动获取</param>
        /// <returns></returns>
        public async Task<WxInfoJsSdk> ShowWxWorkJsSdkAsync(string url, IList<string> jsApiList, string token)
        {
            // Debug and AppId are set first so that even an early return carries them. Succes
            // stays unset when no ticket can be had.
            WxInfoJsSdk json = new WxInfoJsSdk()
            {
                Debug = Config.JsSdkDebug,
                AppId = Config.corpid,
            };
            if (string.IsNullOrEmpty(token))
            {
                // Passing an empty string makes the ticket lookup fall back to the cached access
                // token. The ticket itself comes from the cache when present.
                var resultBaseModel = await ShowJsapiTicketRedisAsync("");
                if (!resultBaseModel.Success)
                {
                    return json;
                }
                else
                {
                    token = resultBaseModel.Code;
                }
            }

            json.NonceStr = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetNoncestr();
            long timestamp = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetTimestamp();
            // The signature is computed from the ticket, nonce, timestamp and page url. The same
            // nonce and timestamp go back in the result because the page must pass identical
            // values to the JS-SDK config.
            json.Signature = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetSignature(token, json.NonceStr, timestamp, url);
            json.Timestamp = timestamp.ToString();
            StringBuilder sb = new StringBuilder();
            // Each API name is quoted and joined by commas, so [scanQRCode, chooseImage] becomes
            // 'scanQRCode','chooseImage'. An empty list leaves the string empty.
            foreach (string item in jsApiList)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("'{0}'", item);
            }
            json.JsApiList = sb.ToString();
            json.Succes = true;
            return json;
        }

        /// <summary>
        /// 返回WxWork Js-Sdk
        /// </summary>
        /// <param name="url">当前网页的URL，不包含#及其后面部分 </param>
        /// <param name="jsApiList">需要使用的JS接口列表</param>
        /// <param name="token">JsapiAgentTicket，为空时自动获取</param>
        /// <returns></returns>
        public async Task<WxInfoJsSdk> ShowWxWorkJsAgentSdkAsync(string url, IList<string> jsApiList, string token)
        {
            WxInfoJsSdk json = new WxInfoJsSdk()
            {
                Debug = Config.JsSdkDebug,
                AppId = Config.corpid,
            };
            if (string.IsNullOrEmpty(token))
            {
                // The agent ticket has no cache step, so each call without a token makes a fresh
                // agent-ticket request.
                var resultBaseModel = await ShowJsapiAgentTicketAsync("");
                if (!resultBaseModel.Success)
                {
                    return json;
                }
                else
                {
                    token = resultBaseModel.Code;
                }
            }

            json.NonceStr = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetNoncestr();
            long timestamp = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetTimestamp();
            json.Signature = Senparc.Weixin.Work.Helpers.JSSDKHelper.GetSignature(token, json.NonceStr, timestamp, url);
            json.Timestamp = timestamp.ToString();
            StringBuilder sb = new StringBuilder();
            foreach (string item in jsApiList)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("'{0}'", item);
            }
            json.JsApiList = sb.ToString();
            json.Succes = true;
            return json;
        }

        /// <summary>
        /// 读取配置
        /// </summary>
        /// <returns></returns>
        public WxWorkConfig ReadConfig()
        {
            string configPath = "config/WeiXinWork.json";
            ConfigHelper configHelper = new ConfigHelper();

            WxWorkConfig wxWorkConfig = new WxWorkConfig();
            
            // A read failure is logged rather than thrown, and the default config built above is
            // kept.
            try
            {
                wxWorkConfig = configHelper.Reader<WxWorkConfig>(configPath);
            }
            catch (Exception ex)
            {                
                LogHelper.LogException(ex);                
            }
            // The reader may yield null, which is replaced so callers can read fields without a
            // null check.
            if (wxWorkConfig == null)
            {
                wxWorkConfig = new WxWorkConfig();
            }
            return wxWorkConfig;
        }
    }
}
