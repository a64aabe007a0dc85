/*
 * Sends HTTP requests through one shared HttpClient. Request builds a message from optional
 * headers and an optional body, BasicAuth sends a GET with a Basic Authorization header, and
 * DownloadAsync streams a GET response into a file. Responses are returned without a status check,
 * so callers read the status themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace MyLib.Func
{
    public class MyHttp
    {
        private static readonly HttpClient _Client = new HttpClient();

        ///<summary>リクエスト送信（名前が空のヘッダは送らない、bodyがnullなら本文なし）</summary>
        public static async Task<HttpResponseMessage> Request(HttpMethod method, string url, List<(string, string)> headers, string body, string mediaType, Encoding encoding)
        {
            var req = new HttpRequestMessage(method, url);
            foreach (var (name, val) in headers)
            {
                if (string.IsNullOrEmpty(name)) continue;
                // TryAddWithoutValidation skips value checks; content headers such as Content-Type
                // are not taken on the request and come from StringContent instead.
                req.Headers.TryAddWithoutValidation(name, val);
            }
            if (body != null) req.Content = new StringContent(body, encoding ?? Encoding.UTF8, mediaType ?? "text/plain");

            return await _Client.SendAsync(req);
        }

        ///<summary>Basic認証付きGET（Authorizationはリクエストに残るので呼び出し側で読める）</summary>
        public static async Task<HttpResponseMessage> BasicAuth(string url, string id, string pw)
        {
            var req = new HttpRequestMessage(HttpMethod.Get, url);
            // The credentials are id and pw joined by a colon, UTF-8 encoded and base64 encoded,
            // so id "id" with pw "pw" gives "aWQ6cHc=".
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(id + ":" + pw)));

            return await _Client.SendAsync(req);
        }

        ///<summary>GETした本文をファイルに保存</summary>
        public static async Task DownloadAsync(string url, string savePath, List<(string, string)> headers)
        {
            // The body is written whatever the status code; the response is disposed after
            // copying.
            using var res = await Request(HttpMethod.Get, url, headers, null, null, null);
            using var fs = new FileStream(savePath, FileMode.Create, FileAccess.Write);
            await res.Content.CopyToAsync(fs);
        }
    }
}
