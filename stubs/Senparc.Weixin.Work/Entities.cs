// Stand-in for the Senparc.Weixin.Work package: the platform's result bodies that the plug-in reads.
namespace Senparc.Weixin.Entities
{
    public class WorkJsonResult
    {
        public int errcode { get; set; }

        public string errmsg { get; set; }
    }
}

namespace Senparc.Weixin.Work.Entities
{
    public class AccessTokenResult : Senparc.Weixin.Entities.WorkJsonResult
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }
    }

    public class JsApiTicketResult : Senparc.Weixin.Entities.WorkJsonResult
    {
        public string ticket { get; set; }

        public int expires_in { get; set; }
    }
}
