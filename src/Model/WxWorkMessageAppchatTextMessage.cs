/*
 * Plain-text message content addressed to one existing group chat by its chatid.
 */
namespace NormeLor.Service.Plugin.WeiXin.Work.Model
{
    /// <summary>
    /// 群聊文本消息
    /// </summary>
    public class WxWorkMessageAppchatTextMessage
    {
        public string chatid { get; set; }

        public string content { get; set; }
    }
}
