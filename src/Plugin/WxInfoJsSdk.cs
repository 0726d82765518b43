/*
 * JS-SDK page configuration: app id, nonce, timestamp and signature, with the API names quoted and
 * comma-joined (a and b give 'a','b'; an empty list gives "").
 */
namespace NormeLor.Plugin.Models.WeiXin
{
    /// <summary>
    /// 企业微信 JS-SDK 页面配置
    /// </summary>
    public class WxInfoJsSdk
    {
        public bool Debug { get; set; }

        public string AppId { get; set; }

        public string NonceStr { get; set; }

        public string Signature { get; set; }

        public string Timestamp { get; set; }

        /// <summary>
        /// 接口列表，如 'a','b'
        /// </summary>
        public string JsApiList { get; set; }

        public bool Succes { get; set; }
    }
}
