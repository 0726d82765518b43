/*
 * Sends requests to the WeChat Work group-chat endpoints to create a chat, update a chat, and send
 * card, text or raw JSON messages to it. Each request path first passes its token through
 * CheckTokenAsync, which keeps a token the caller supplied or else asks IWorkTokenService for the
 * cached one. It then posts a JSON body to the appchat URL with that token in the query string.
 * The two typed send overloads only build and serialize a message object and hand the JSON to the
 * string overload, so every send shares one request and error path. Results come back as a
 * ResultBaseModel whose Msg holds either the platform's errmsg or the HTTP helper's message.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using Senparc.Weixin.Work.AdvancedAPIs.Chat;
using NormeLor.Plugin.Models.WeiXin;
using Senparc.Weixin.Entities;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.WeiXin.Work.Model;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Work.Implementation
{
    /// <summary>
    /// 企业微信消息管理服务
    /// </summary>
    public class WorkMessageService : ServiceBase, IWorkMessageService
    {
        /// <summary>
        /// Supplies the cached access token when a caller passes none; see CheckTokenAsync.
        /// </summary>
        private readonly IWorkTokenService workTokenService;
        private readonly IRedisCachesService redisCachesService;
        private readonly ILogger _logger;
        private readonly WxWorkConfig wxWorkConfig;

        public WorkMessageService(ILoggerFactory loggerFactory, IRedisCachesService _redisCachesService, IWorkTokenService _workTokenService)
        {
            redisCachesService = _redisCachesService;
            _logger = loggerFactory.CreateLogger<WorkMessageService>();
            workTokenService = _workTokenService;
            // ReadConfig reads the configuration file again on each call, so this instance keeps
            // its own copy taken at construction.
            wxWorkConfig = this.workTokenService.ReadConfig();

        }

        /// <summary>
        /// 群聊创建
        /// </summary>
        /// <param name="messageAppchat"></param>
        /// <returns></returns>
        public async Task<ResultBaseModel> AppchatCreateAsync(string accessToken, WxWorkMessageAppchat messageAppchat)
        {
            // A null or empty token is swapped for the cached one. If that lookup fails, its
            // result, including its Msg, goes back to the caller unchanged.
            var result = await CheckTokenAsync(accessToken);
            if (!result.Success)
            {
                return result;
            }
            // On success CheckTokenAsync carries the usable token in Code. result is then replaced
            // so the token is not returned in Code.
            accessToken = result.Code;
            result = new ResultBaseModel();

            var url = $"https://qyapi.weixin.qq.com/cgi-bin/appchat/create?access_token={accessToken}";
            string parameter = StringHelper.Serialize(messageAppchat);


            // response.Success reports only the HTTP call, while errcode in the body reports the
            // platform's verdict. Both must pass before the chat counts as created.
            var response = await WebBaseTHelper.HttpClientPostAsync<CreateChatResult>(url, parameter, null, "application/json");
            if (response.Success)
            {
                if (response.Value.errcode == 0)
                {
                    result.Success = true;
                    // Code returns the chatid the platform assigned, which the update and send
                    // calls take to address this group.
                    result.Code = response.Value.chatid;
                }
                else
                {
                    result.Msg = response.Value.errmsg;
                }
            }
            else
            {
                result.Msg = response.Msg;
            }

            return result;
        }

        /// <summary>
        /// 群聊更新
        /// </summary>
        /// <param name="messageAppchat"></param>
        /// <returns></returns>
        public async Task<ResultBaseModel> AppchatUpdateAsync(string accessToken, WxWorkMessageAppchatUpdate messageAppchat)
        {
            var result = await CheckTokenAsync(accessToken);
            if (!result.Success)
            {
                return result;
            }
            accessToken = result.Code;
            result = new ResultBaseModel();





            // Uses the same token and error handling as AppchatCreateAsync, but a successful
            // update returns no Code, only Success.
            var url = $"https://qyapi.weixin.qq.com/cgi-bin/appchat/update?access_token={accessToken}";
            string parameter = StringHelper.Serialize(messageAppchat);


            var response = await WebBaseTHelper.HttpClientPostAsync<WorkJsonResult>(url, parameter, null, "application/json");
            if (response.Success)
            {
                if (response.Value.errcode == 0)
                {
                    result.Success = true;                    
                }
                else
                {
                    result.Msg = response.Value.errmsg;
                }
            }
            else
            {
                result.Msg = response.Msg;
            }

            return result;
        }

        /// <summary>
        /// 发送消息 卡片消息
        /// </summary>
        /// <param name="appchatCardMessage"></param>
        /// <returns></returns>
        public async Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, WxWorkMessageAppchatCardMessage appchatCardMessage)
        {
            // The card fields are mapped into the library's text-card message data and serialized,
            // with chatid naming the target group.
            string parameter = StringHelper.Serialize(new SendTextCardMessageData(appchatCardMessage.chatid, appchatCardMessage.title, appchatCardMessage.description, appchatCardMessage.url, appchatCardMessage.btntxt));
            return await AppchatSentMessageAsync(accessToken, parameter);
        }

        /// <summary>
        /// 发送消息 文本消息
        /// </summary>
        /// <param name="appchatTextMessage"></param>
        /// <returns></returns>
        public async Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, WxWorkMessageAppchatTextMessage appchatTextMessage)
        {
            // Builds and serializes the text message for the given chatid, then sends it through
            // the string overload.
            string messageJson = StringHelper.Serialize(new SendTextMessageData(appchatTextMessage.chatid,appchatTextMessage.content));
            return await AppchatSentMessageAsync(accessToken, messageJson);
        }

        /// <summary>
        /// 发送消息 自定义消息消息
        /// </summary>
        /// <param name="messageJson"></param>
        /// <returns></returns>
        public async Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, string messageJson)
        {
            // The string overload serves both typed overloads and can be called directly with any
            // message JSON; the body is posted exactly as given.
            var result = await CheckTokenAsync(accessToken);
            if (!result.Success)
            {
                return result;
            }
            accessToken = result.Code;
            result = new ResultBaseModel();

            var url = $"https://qyapi.weixin.qq.com/cgi-bin/appchat/send?access_token={accessToken}";
            var response = await WebBaseTHelper.HttpClientPostAsync<WorkJsonResult>(url, messageJson, null, "application/json");
            if (response.Success)
            {
                // Value may be null even when the request itself succeeded, so errcode is read
                // with ?. first. With no body, the helper's Msg is reported instead of an errmsg.
                if (response.Value?.errcode == 0)
                {
                    result.Success = true;
                }
                else if(response.Value != null)
                {
                    result.Msg = response.Value.errmsg;
                }
                else
                {
                    result.Msg = response.Msg;
                }
            }
            else
            {
                result.Msg = response.Msg;
            }
            return result;
        }

        

        /// <summary>
        /// 验证token是否为空
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        private async Task<ResultBaseModel> CheckTokenAsync(string accessToken)
        {
            ResultBaseModel resultBaseModel = new ResultBaseModel();
            // Null and empty are handled alike: either one triggers the cached-token lookup in the
            // token service.
            if (string.IsNullOrEmpty(accessToken))
            {
                resultBaseModel = await workTokenService.ShowAccessTokenRedisAsync();
            }
            else
            {
                // A given token is passed on without any request to the platform. It goes into
                // Code so callers read the token from the same field in both branches.
                resultBaseModel.Success = true;
                resultBaseModel.Code = accessToken;
            }
            return resultBaseModel;
        }


    }
}
