/*
 * Wraps WebBaseTHelper's blocking POST and turns any failure into an HttpRequestException carrying
 * the failure's Msg, so callers get either the deserialized value or an exception.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// HTTP 请求帮助类，失败时抛出异常
    /// </summary>
    public static class WebNewHelper
    {
        /// <summary>
        /// POST 请求，返回体按 JSON 读为 T
        /// </summary>
        public static T HttpClientPost<T>(string url, string parameter, Dictionary<string, string> headers, string contentType)
        {
            var result = WebBaseTHelper.HttpClientPost<T>(url, parameter, headers, contentType);
            if (!result.Success)
            {
                throw new HttpRequestException(result.Msg);
            }
            return result.Value;
        }
    }
}
