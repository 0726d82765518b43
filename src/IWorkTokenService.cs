/*
 * Declares token and ticket retrieval for the corp: access tokens fetched directly or through a
 * cache, corp and agent jsapi tickets, JS-SDK page configurations signed with those tickets, and
 * reading of the corp settings.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Work
{
    /// <summary>
    /// 企业微信验证
    /// </summary>
    public interface IWorkTokenService
    {
        ResultBaseModel ShowAccessToken();

        Task<ResultBaseModel> ShowAccessTokenRedisAsync();

        Task<ResultBaseModel> ShowAccessTokenRedisAsync(WxWorkConfig workConfig);

        ResultBaseModel ShowAccessToken(string Corpid, string Corpsecret);

        Task<ResultBaseModel> ShowJsapiTicketRedisAsync(string accessToken);

        Task<ResultBaseModel> ShowJsapiTicketAsync(string accessToken);

        Task<ResultBaseModel> ShowJsapiAgentTicketAsync(string accessToken);

        Task<WxInfoJsSdk> ShowWxWorkJsSdkAsync(string url, IList<string> jsApiList, string token);

        Task<WxInfoJsSdk> ShowWxWorkJsAgentSdkAsync(string url, IList<string> jsApiList, string token);

        WxWorkConfig ReadConfig();
    }
}
