/*
 * The one place the program talks HTTP itself. GetString downloads a page body and HeadRequest asks
 * only for the headers; both are synchronous, because their callers already run on worker
 * threads, and both give up after the caller's timeout. GetString throws on any failure, so each
 * caller decides what an unreachable server means for it.
 */
using System;
using System.Net.Http;

namespace VELNENEX.WinWizard.Services
{
    public static class Http
    {
        /// <summary>The same browser-like agent the upgrade script's downloads send.</summary>
        private const string UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) VELNENEXWinWizard";

        /// <summary>
        /// The body of a successful GET as text. A network error, a timeout or a status other than
        /// 2xx throws.
        /// </summary>
        public static string GetString(string url, TimeSpan timeout)
        {
            using (var response = Send(HttpMethod.Get, url, timeout))
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The response to a HEAD request, whatever its status; the caller disposes it. Only a
        /// network error or a timeout throws.
        /// </summary>
        public static HttpResponseMessage HeadRequest(string url, TimeSpan timeout) => Send(HttpMethod.Head, url, timeout);

        private static HttpResponseMessage Send(HttpMethod method, string url, TimeSpan timeout)
        {
            // A client per call keeps the timeout per call; the handler is owned by the client and
            // the response stays readable after the client is disposed.
            using (var client = new HttpClient { Timeout = timeout })
            {
                var request = new HttpRequestMessage(method, url);
                request.Headers.UserAgent.ParseAdd(UserAgent);
                return client.Send(request, HttpCompletionOption.ResponseContentRead);
            }
        }
    }
}
