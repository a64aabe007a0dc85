/*
 * Wraps GET requests and downloads behind Basic authentication that is renewed on demand. The one
 * shared state is _NowAuthData, the header sent with every request. GetBody and DownloadAsync call
 * CheckAuth first, which probes the check URL and refreshes the header only after a 401.
 */
using MyLib.Func;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MyLib.Class
{
    public enum HttpRequestTypeEnum
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public class MyBasicHttpUtilClass
    {

        #region フィールド
        private string _ID;
        private string _PW;
        private string _ReAuthCheckUrl;

        /// <summary>
        /// Header name and value sent with each request; both stay null until CheckAuth first gets
        /// a 401.
        /// </summary>
        private (string, string) _NowAuthData;
        #endregion

        #region コンストラクタ
        public MyBasicHttpUtilClass(string id, string pw, string reAuthCheckUrl)
        {
            _ID = id;
            _PW = pw;
            _ReAuthCheckUrl = reAuthCheckUrl;
        }
        #endregion


        /// <summary>
        /// Any status other than 401 counts as authenticated, so a 404 or 500 from the check URL
        /// still returns true.
        /// </summary>
        public async Task<bool> CheckAuth()
        {
            var chk1 = await MyHttp.Request(HttpMethod.Get, _ReAuthCheckUrl, new List<(string, string)>() { (_NowAuthData.Item1, _NowAuthData.Item2) }, null, null, null);
            if (chk1.StatusCode == HttpStatusCode.Unauthorized)
            {
                var res = await MyHttp.BasicAuth(_ReAuthCheckUrl, _ID, _PW);
                // The credential is read from the Authorization header of the request that
                // produced the response, then stored as scheme and parameter joined by one space.
                var chk = res.RequestMessage.Headers.Authorization;
                var aut = chk.Scheme + " " + chk.Parameter;
                _NowAuthData = ("Authorization", aut);

                var chk2 = await MyHttp.Request(HttpMethod.Get, _ReAuthCheckUrl, new List<(string, string)>() { (_NowAuthData.Item1, _NowAuthData.Item2) }, null, null, null);
                if (chk2.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }
            }


            return true;
        }


        /// <summary>
        /// Only GET is probed, and any other request type returns false without sending anything.
        /// The current header is used as is, with no renewal.
        /// </summary>
        public async Task<bool> CheckTheUrlAuth(string url, HttpRequestTypeEnum httpType = HttpRequestTypeEnum.GET)
        {
            if (httpType == HttpRequestTypeEnum.GET)
            {
                var chk1 = await MyHttp.Request(HttpMethod.Get, url, new List<(string, string)>() { (_NowAuthData.Item1, _NowAuthData.Item2) }, null, null, null);
                if (chk1.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return false;
                }

                return true;
            }

            return false;
        }


        public async Task<string> GetBody(string url)
        {
            // Returns null when authentication still fails after one renewal; otherwise the body
            // is read whatever the status of the request below.
            if (await CheckAuth() == false) return null;

            return await (await MyHttp.Request(HttpMethod.Get, url, new List<(string, string)>() { (_NowAuthData.Item1, _NowAuthData.Item2) }, null, null, null)).Content.ReadAsStringAsync();
        }


        public async Task DownloadAsync(string url, string saveFullPath)
        {
            if (await CheckAuth() == false) return;

            await MyHttp.DownloadAsync(url, saveFullPath, new List<(string, string)>() { (_NowAuthData.Item1, _NowAuthData.Item2) });
        }
    }
}
