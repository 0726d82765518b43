namespace NormeLor.Plugin.Models.WeiXin
{
    /// <summary>
    /// 企业微信配置（config/WeiXinWork.json）
    /// </summary>
    public class WxWorkConfig
    {
        /// <summary>
        /// 企业ID
        /// </summary>
        public string corpid { get; set; }

        /// <summary>
        /// 应用的凭证密钥
        /// </summary>
        public string corpsecret { get; set; }

        /// <summary>
        /// 应用ID
        /// </summary>
        public string Agentid { get; set; }

        /// <summary>
        /// 为 true 时不请求，返回标记 IsAuthorize==True
        /// </summary>
        public bool IsToken { get; set; }

        /// <summary>
        /// JS-SDK 调试模式
        /// </summary>
        public bool JsSdkDebug { get; set; }
    }
}
