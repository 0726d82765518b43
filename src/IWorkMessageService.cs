/*
 * Declares the group-chat operations: create, update, and three ways to send a message (a card, a
 * text or a ready JSON body). Each takes an access token first and answers with a ResultBaseModel.
 */
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Service.Plugin.WeiXin.Work.Model;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Work
{
    /// <summary>
    /// 企业微信消息管理服务
    /// </summary>
    public interface IWorkMessageService
    {
        Task<ResultBaseModel> AppchatCreateAsync(string accessToken, WxWorkMessageAppchat messageAppchat);

        Task<ResultBaseModel> AppchatUpdateAsync(string accessToken, WxWorkMessageAppchatUpdate messageAppchat);

        Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, WxWorkMessageAppchatCardMessage appchatCardMessage);

        Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, WxWorkMessageAppchatTextMessage appchatTextMessage);

        Task<ResultBaseModel> AppchatSentMessageAsync(string accessToken, string messageJson);
    }
}
