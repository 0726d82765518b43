// Stand-in for the Senparc.Weixin.Work package: the group-chat result and message bodies, in the platform's JSON shape.
using Senparc.Weixin.Entities;

namespace Senparc.Weixin.Work.AdvancedAPIs.Chat
{
    public class CreateChatResult : WorkJsonResult
    {
        public string chatid { get; set; }
    }

    public class SendTextMessageData
    {
        public SendTextMessageData(string chatid, string content)
        {
            this.chatid = chatid;
            text = new { content };
        }

        public string chatid { get; }

        public string msgtype { get; } = "text";

        public object text { get; }
    }

    public class SendTextCardMessageData
    {
        public SendTextCardMessageData(string chatid, string title, string description, string url, string btntxt)
        {
            this.chatid = chatid;
            textcard = new { title, description, url, btntxt };
        }

        public string chatid { get; }

        public string msgtype { get; } = "textcard";

        public object textcard { get; }
    }
}
