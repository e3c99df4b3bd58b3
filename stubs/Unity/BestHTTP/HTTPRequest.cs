// Stand-in for BestHTTP: HTTPRequest/HTTPResponse, a real GET through HttpClient, yieldable in a coroutine.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; }
        public string DataAsText { get; }

        internal HTTPResponse(int statusCode, string dataAsText)
        {
            StatusCode = statusCode;
            DataAsText = dataAsText;
        }
    }

    public class HTTPRequest : IEnumerator
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private readonly Uri _uri;
        private readonly OnRequestFinishedDelegate _callback;
        private volatile bool _finished;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _callback = callback;
        }

        public bool DisableCache { get; set; }

        public object Current => null;

        /// <summary>
        /// Returns nothing and always sends GET, while BestHTTP's Send returns the request and uses
        /// the method the request was built with.
        /// </summary>
        public void Send()
        {
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using (var message = new HttpRequestMessage(HttpMethod.Get, _uri))
                    {
                        if (DisableCache)
                        {
                            message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                        }
                        using (var reply = await Client.SendAsync(message))
                        {
                            var text = await reply.Content.ReadAsStringAsync();
                            response = new HTTPResponse((int)reply.StatusCode, text);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure gives only a null response, while BestHTTP also sets the request's
                    // State and Exception.
                    response = null;
                }
                MainThread.Post(context, () => Finish(response));
            });
        }

        private void Finish(HTTPResponse response)
        {
            try
            {
                _callback?.Invoke(this, response);
            }
            finally
            {
                _finished = true;
            }
        }

        public bool MoveNext()
        {
            return !_finished;
        }

        public void Reset()
        {
        }
    }
}
