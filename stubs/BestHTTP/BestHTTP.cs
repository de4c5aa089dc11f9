// Stand-in for the BestHTTP plug-in: HTTP requests on System.Net.Http and web sockets on
// System.Net.WebSockets, with callbacks delivered on the main thread through the host's queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }
    public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        /// <summary>Host names or addresses mapped to a port on 127.0.0.1, reached over plain http/ws.</summary>
        public static readonly Dictionary<string, int> HostOverrides = new Dictionary<string, int>();
        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        static HTTPManager()
        {
            Host.Resetting += () => { ConnectTimeout = TimeSpan.FromSeconds(20); RequestTimeout = TimeSpan.FromSeconds(60); };
        }

        internal static Uri Map(Uri uri)
        {
            if (!HostOverrides.TryGetValue(uri.Host, out int port)) return uri;
            string scheme = uri.Scheme == "wss" || uri.Scheme == "ws" ? "ws" : "http";
            return new UriBuilder(uri) { Scheme = scheme, Host = "127.0.0.1", Port = port }.Uri;
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest
    {
        readonly OnRequestFinishedDelegate _callback;
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public List<Cookies.Cookie> Cookies { get; } = new List<Cookies.Cookie>();
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; internal set; }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback = null)
        {
            Uri = uri; MethodType = method; _callback = callback;
        }

        public void SetHeader(string name, string value) { _headers[name] = value; }
        /// <summary>
        /// Here AddHeader replaces any earlier value, exactly like SetHeader, whereas BestHTTP's
        /// AddHeader adds a further value under the same name.
        /// </summary>
        public void AddHeader(string name, string value) { _headers[name] = value; }
        internal IEnumerable<KeyValuePair<string, string>> Headers => _headers;

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            int epoch = Host.BeginRequest();
            Task.Run(() => Run(epoch));
            return this;
        }

        async Task Run(int epoch)
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            try
            {
                using var handler = new SocketsHttpHandler { ConnectTimeout = HTTPManager.ConnectTimeout, UseCookies = false };
                using var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                var message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, HTTPManager.Map(Uri));
                if (RawData != null) message.Content = new ByteArrayContent(RawData);
                foreach (var h in _headers)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(h.Key);
                        message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                if (Cookies.Count > 0) message.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", Cookies.Select(c => c.Name + "=" + c.Value)));
                using var timeout = new CancellationTokenSource(HTTPManager.RequestTimeout);
                HttpResponseMessage r = await client.SendAsync(message, timeout.Token);
                byte[] data = await r.Content.ReadAsByteArrayAsync(timeout.Token);
                response = new HTTPResponse { StatusCode = (int)r.StatusCode, Message = r.ReasonPhrase, DataAsText = Encoding.UTF8.GetString(data) };
                state = HTTPRequestStates.Finished;
            }
            catch (OperationCanceledException ex)
            {
                state = ex.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.TimedOut;
            }
            catch (Exception ex)
            {
                Exception = ex;
                state = HTTPRequestStates.Error;
            }
            Host.EndRequest(epoch, () =>
            {
                State = state;
                Response = response;
                _callback?.Invoke(this, response);
            });
        }
    }
}

namespace BestHTTP.Cookies
{
    public class Cookie
    {
        public string Name { get; }
        public string Value { get; }
        public Cookie(string name, string value) { Name = name; Value = value; }
    }
}

namespace BestHTTP.Extensions
{
    public static class Extensions
    {
        /// <summary>A string that is not a number throws.</summary>
        public static int ToInt32(this string str) => int.Parse(str);
        public static int ToInt32(this string str, int defaultValue) => int.TryParse(str, out int v) ? v : defaultValue;
    }
}

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    /// <summary>Events are raised on the main thread.</summary>
    public class WebSocket
    {
        readonly ClientWebSocket _socket = new ClientWebSocket();
        readonly Uri _uri;
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;
        public HTTPRequest InternalRequest { get; }

        public WebSocket(Uri uri)
        {
            _uri = uri;
            InternalRequest = new HTTPRequest(uri, HTTPMethods.Get);
        }

        public void Open()
        {
            foreach (var h in InternalRequest.Headers) _socket.Options.SetRequestHeader(h.Key, h.Value);
            _socket.Options.CollectHttpResponseDetails = true;
            // The handshake counts as a request in flight, so frames wait for it as for HTTP.
            int epoch = Host.BeginRequest();
            bool opened = false;
            Task.Run(async () =>
            {
                try
                {
                    await _socket.ConnectAsync(HTTPManager.Map(_uri), CancellationToken.None);
                    opened = true;
                    Host.EndRequest(epoch, () => OnOpen?.Invoke(this));
                    await Receive();
                }
                catch (Exception ex)
                {
                    if (_socket.HttpStatusCode != 0)
                        InternalRequest.Response = new HTTPResponse { StatusCode = (int)_socket.HttpStatusCode, Message = _socket.HttpStatusCode.ToString() };
                    if (opened) Host.Post(() => OnError?.Invoke(this, ex));
                    else Host.EndRequest(epoch, () => OnError?.Invoke(this, ex));
                }
            });
        }

        async Task Receive()
        {
            var buffer = new byte[64 * 1024];
            while (_socket.State == WebSocketState.Open)
            {
                var data = new List<byte>();
                WebSocketReceiveResult r;
                do
                {
                    r = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                    data.AddRange(buffer.Take(r.Count));
                } while (!r.EndOfMessage);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    var code = (ushort)(r.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                    string reason = r.CloseStatusDescription;
                    Host.Post(() => OnClosed?.Invoke(this, code, reason));
                    return;
                }
                byte[] bytes = data.ToArray();
                if (r.MessageType == WebSocketMessageType.Binary) Host.Post(() => OnBinary?.Invoke(this, bytes));
                else Host.Post(() => OnMessage?.Invoke(this, Encoding.UTF8.GetString(bytes)));
            }
        }

        /// <summary>
        /// In this stub, Send blocks until the frame is written, whereas BestHTTP queues the
        /// message and returns at once.
        /// </summary>
        public void Send(byte[] data) { _socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None).Wait(); }
    }
}
