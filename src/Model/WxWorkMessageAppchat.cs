/*
 * Data for creating a group chat: its name, owner, member ids and an optional chatid. The tests
 * expect a create with one member to fail.
 */
using System.Collections.Generic;

namespace NormeLor.Service.Plugin.WeiXin.Work.Model
{
    /// <summary>
    /// 群聊创建
    /// </summary>
    public class WxWorkMessageAppchat
    {
        public string name { get; set; }

        /// <summary>
        /// 群主，为空时取第一个成员
        /// </summary>
        public string owner { get; set; }

        public List<string> userlist { get; set; }

        /// <summary>
        /// 群聊id，为空时自动生成
        /// </summary>
        public string chatid { get; set; }
    }
}
