/*
 * Posts a string body through one shared HttpClient and folds every outcome into a
 * ResultBaseModel<T> instead of throwing. A 2xx body is read as JSON into Value with Success true;
 * otherwise Success is false and Msg holds either the status code with the body or the exception
 * message. The synchronous overload blocks on the async one.
 */
using NormeLor.Frame.Core.Common.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// HTTP 请求帮助类，失败时不抛异常，在 Msg 中说明原因
    /// </summary>
    public static class WebBaseTHelper
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// POST 请求，返回体按 JSON 读为 T
        /// </summary>
        public static async Task<ResultBaseModel<T>> HttpClientPostAsync<T>(string url, string parameter, Dictionary<string, string> headers, string contentType)
        {
            var result = new ResultBaseModel<T>();
            try
            {
                // A null parameter is sent as an empty body.
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(parameter ?? "", Encoding.UTF8, contentType)
                };
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    // The return value is ignored, so a header that cannot go on a request, such
                    // as Content-Type, is dropped without notice.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // For a 404 with the body "not found", Msg reads "HTTP 404: not found" and
                    // Value stays at its default.
                    result.Msg = $"HTTP {(int)response.StatusCode}: {body}";
                    return result;
                }
                result.Value = JsonSerializer.Deserialize<T>(body);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Msg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// POST 请求（同步）
        /// </summary>
        public static ResultBaseModel<T> HttpClientPost<T>(string url, string parameter, Dictionary<string, string> headers, string contentType)
        {
            return HttpClientPostAsync<T>(url, parameter, headers, contentType).GetAwaiter().GetResult();
        }
    }
}
