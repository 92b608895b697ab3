// Stand-in for UnityEngine: WWW, fetching file:// URLs from disk and http(s):// URLs with HttpClient in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Yielded, it waits until the fetch is done. Without Player.RealTime frames take no wall time, so reading isDone
    // waits for the fetch: the game's clock does not run on (nor time out) while a download is under way.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        private readonly Task _task;
        private byte[] _bytes = Array.Empty<byte>();
        private string _error;

        public WWW(string url)
        {
            this.url = url;
            foreach (var map in Player.UrlMap)
            {
                if (url.StartsWith(map.Key, StringComparison.Ordinal))
                    url = map.Value + url.Substring(map.Key.Length);
            }
            _task = Task.Run(() => Fetch(url));
        }

        public string url { get; }

        public bool isDone
        {
            get
            {
                if (!Player.RealTime && !_task.IsCompleted)
                    _task.Wait();
                return _task.IsCompleted;
            }
        }

        public float progress => isDone ? 1 : 0;
        public string error => isDone ? _error : null;
        public byte[] bytes => isDone ? _bytes : Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => !isDone;

        private async Task Fetch(string address)
        {
            try
            {
                if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
                {
                    _error = "Malformed URL: " + address;
                    return;
                }
                if (uri.IsFile)
                {
                    _bytes = await File.ReadAllBytesAsync(uri.LocalPath);
                    return;
                }
                using (HttpResponseMessage response = await _http.GetAsync(uri))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode)
                        _bytes = body;
                    else
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public void Dispose()
        {
        }
    }
}
