/*
 * Text-card message for one chat: title, description, link and a button text, which the example
 * leaves null when omitted.
 */
namespace NormeLor.Service.Plugin.WeiXin.Work.Model
{
    /// <summary>
    /// 群聊卡片消息
    /// </summary>
    public class WxWorkMessageAppchatCardMessage
    {
        public string chatid { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string url { get; set; }

        public string btntxt { get; set; }
    }
}
