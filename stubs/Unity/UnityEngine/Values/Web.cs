// Stand-in for UnityEngine.WWW, WWWForm and Ping: real HTTP and ICMP requests run in the background.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string Name, byte[] Data)> _files = new List<(string, byte[])>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            _files.Add((fieldName, contents ?? Array.Empty<byte>()));
        }

        internal HttpContent ToContent()
        {
            if (_files.Count == 0)
            {
                return new FormUrlEncodedContent(_fields);
            }
            var content = new MultipartFormDataContent();
            foreach (var field in _fields)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            foreach (var file in _files)
            {
                content.Add(new ByteArrayContent(file.Data), file.Name, file.Name + ".dat");
            }
            return content;
        }
    }

    // Yield it in a coroutine: as an IEnumerator it keeps going until the request is done.
    public class WWW : IEnumerator, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();

        private volatile bool _isDone;
        private string _text = "";
        private string _error;

        public WWW(string url)
            : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(() => Send(url, form));
        }

        public bool isDone => _isDone;
        public string text => _text;
        public string error => _error;

        private async Task Send(string url, WWWForm form)
        {
            try
            {
                using HttpResponseMessage response = form == null
                    ? await _client.GetAsync(url)
                    : await _client.PostAsync(url, form.ToContent());
                _text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    _error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            _isDone = true;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !_isDone;
        void IEnumerator.Reset()
        {
        }

        /// <summary>
        /// Empty here: the request goes on running in the background, whereas Unity's Dispose
        /// aborts it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class Ping
    {
        private volatile bool _isDone;
        private volatile int _time = -1;
        private volatile bool _destroyed;

        public Ping(string address)
        {
            Task.Run(() => Send(address));
        }

        public bool isDone => _isDone;
        public int time => _time;

        public void DestroyPing()
        {
            _destroyed = true;
        }

        // The time is the measured round trip in whole milliseconds, rounded up.
        private async Task Send(string address)
        {
            try
            {
                using var ping = new System.Net.NetworkInformation.Ping();
                var watch = Stopwatch.StartNew();
                var reply = await ping.SendPingAsync(address, 10000);
                watch.Stop();
                if (!_destroyed && reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    _time = Math.Max(1, (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds));
                }
            }
            catch (Exception)
            {
            }
            if (!_destroyed)
            {
                _isDone = true;
            }
        }
    }
}
