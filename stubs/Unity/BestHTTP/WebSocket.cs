// Stand-in for BestHTTP.WebSocket: a WebSocket client over ClientWebSocket, callbacks on the main thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);

    public class WebSocket
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketErrorDescriptionDelegate OnErrorDesc;
        public OnWebSocketClosedDelegate OnClosed;

        private readonly Uri _uri;
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly object _sendLock = new object();
        private Task _sendChain = Task.CompletedTask;
        private SynchronizationContext _context;
        private volatile bool _closing;
        private int _ended;

        public WebSocket(Uri uri)
        {
            _uri = uri;
        }

        public bool IsOpen => _socket.State == WebSocketState.Open;

        public void Open()
        {
            // Callbacks go to the SynchronizationContext captured here, so if Open runs on a
            // thread with no current context, every callback runs on a thread-pool thread;
            // BestHTTP delivers its WebSocket callbacks on Unity's main thread.
            _context = SynchronizationContext.Current;
            Task.Run(RunAsync);
        }

        public void Send(string message)
        {
            Enqueue(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
        }

        public void Send(byte[] buffer)
        {
            Enqueue(buffer, WebSocketMessageType.Binary);
        }

        public void Close()
        {
            if (_closing)
            {
                return;
            }
            if (!IsOpen)
            {
                // Still connecting: the connect is given up.
                if (_socket.State is WebSocketState.None or WebSocketState.Connecting)
                {
                    _closing = true;
                    _socket.Abort();
                }
                return;
            }
            _closing = true;
            lock (_sendLock)
            {
                _sendChain = _sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", CancellationToken.None);
                    }
                    catch (Exception)
                    {
                        _socket.Abort();
                    }
                }).Unwrap();
            }
        }

        private void Enqueue(byte[] data, WebSocketMessageType type)
        {
            if (!IsOpen || _closing)
            {
                return;
            }
            lock (_sendLock)
            {
                _sendChain = _sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await _socket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        Fail(e.Message);
                    }
                }).Unwrap();
            }
        }

        private async Task RunAsync()
        {
            try
            {
                await _socket.ConnectAsync(_uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return;
            }

            Post(() => OnOpen?.Invoke(this));

            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        var code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        var reason = result.CloseStatusDescription ?? string.Empty;
                        if (_socket.State == WebSocketState.CloseReceived)
                        {
                            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        }
                        if (Interlocked.Exchange(ref _ended, 1) == 0)
                        {
                            Post(() => OnClosed?.Invoke(this, code, reason));
                        }
                        return;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    var data = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        var text = Encoding.UTF8.GetString(data);
                        Post(() => OnMessage?.Invoke(this, text));
                    }
                    else
                    {
                        Post(() => OnBinary?.Invoke(this, data));
                    }
                }
            }
            catch (Exception e)
            {
                if (_closing && Interlocked.Exchange(ref _ended, 1) == 0)
                {
                    Post(() => OnClosed?.Invoke(this, (ushort)WebSocketCloseStatus.NormalClosure, string.Empty));
                }
                Fail(e.Message);
            }
        }

        private void Fail(string reason)
        {
            if (Interlocked.Exchange(ref _ended, 1) != 0)
            {
                return;
            }
            _socket.Abort();
            Post(() => OnErrorDesc?.Invoke(this, reason));
        }

        private void Post(Action action)
        {
            MainThread.Post(_context, action);
        }
    }
}
