/*
 * Changes to an existing chat, addressed by chatid: a new name or owner, members to add and
 * members to remove.
 */
using System.Collections.Generic;

namespace NormeLor.Service.Plugin.WeiXin.Work.Model
{
    /// <summary>
    /// 群聊更新
    /// </summary>
    public class WxWorkMessageAppchatUpdate
    {
        public string chatid { get; set; }

        public string name { get; set; }

        public string owner { get; set; }

        public List<string> add_user_list { get; set; }

        public List<string> del_user_list { get; set; }
    }
}
