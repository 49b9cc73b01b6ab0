// Stand-in for the platform webview (WebView2 on Windows): an HttpListener on loopback answers GETs from the
// WebViewManager's content and carries its IPC over one WebSocket per page; the host page gets a script that
// defines window.external on that socket, as the platform webview does.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal sealed class LoopbackWebViewManager : WebViewManager
{
    private const string HostScript = """
        <script>(() => {
            const ws = new WebSocket("ws" + location.origin.slice(4) + "/_webview"), queue = [];
            let receive;
            ws.onopen = () => queue.splice(0).forEach(m => ws.send(m));
            // A navigation out of the app opens outside its page, as the platform webview hands it to the system browser.
            ws.onmessage = e => {
                const [, uri] = e.data.startsWith('__bwv:["Navigate",') ? JSON.parse(e.data.slice(6)) : [];
                /^https?:/i.test(uri) && !uri.startsWith(document.baseURI) ? window.open(uri, "_blank") : receive(e.data);
            };
            window.external = { sendMessage: m => ws.readyState === 1 ? ws.send(m) : queue.push(m), receiveMessage: f => receive = f };
            document.addEventListener("DOMContentLoaded", () => document.querySelector("script[autostart=false]") && Blazor.start());
        })();</script>
        """;

    private readonly HttpListener _listener = new();
    private readonly Uri _baseUri;
    private readonly object _sendLock = new();
    private WebSocket? _socket;
    private Task _sending = Task.CompletedTask;

    public LoopbackWebViewManager(IServiceProvider services, Dispatcher dispatcher, Uri baseUri, IFileProvider fileProvider, string hostPage)
        : base(services, dispatcher, baseUri, fileProvider, new JSComponentConfigurationStore(), hostPage)
    {
        _baseUri = baseUri;
        _listener.Prefixes.Add(baseUri.ToString());
        _listener.Start();
        _ = Task.Run(ListenAsync);
    }

    /// <summary>
    /// Here navigation only writes a console line; MAUI's WebView2 manager instead navigates the
    /// webview to the address.
    /// </summary>
    protected override void NavigateCore(Uri absoluteUri) => Console.WriteLine($"BlazorWebView: open {absoluteUri} in a browser");

    protected override void SendMessage(string message)
    {
        var socket = _socket;
        if (socket is null) return;
        var bytes = Encoding.UTF8.GetBytes(message);
        lock (_sendLock)
        {
            _sending = _sending.ContinueWith(_ => socket.SendAsync(bytes, WebSocketMessageType.Text, true, default)).Unwrap();
        }
    }

    private async Task ListenAsync()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            _ = context.Request.IsWebSocketRequest ? ReceiveAsync(context) : Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        var path = context.Request.Url!.AbsolutePath;
        if (TryGetResponseContent(new Uri(_baseUri, path).ToString(), !Path.HasExtension(path), out var status, out var message, out var content, out var headers))
        {
            foreach (var header in headers) response.AddHeader(header.Key, header.Value);
            if (headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html"))
            {
                var page = new StreamReader(content).ReadToEnd();
                content = new MemoryStream(Encoding.UTF8.GetBytes(page.Replace("</head>", HostScript + "</head>")));
            }
            response.ContentLength64 = content.Length;
            content.CopyTo(response.OutputStream);
            content.Dispose();
        }
        response.StatusCode = status;
        response.StatusDescription = message;
        response.Close();
    }

    private async Task ReceiveAsync(HttpListenerContext context)
    {
        var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
        var page = new Uri(_baseUri, context.Request.Url!.PathAndQuery);
        // One page at a time, as in a webview: a newer page takes over from the older one.
        Interlocked.Exchange(ref _socket, socket)?.Abort();
        var buffer = new byte[64 * 1024];
        var text = new MemoryStream();
        while (socket.State == WebSocketState.Open)
        {
            var result = await socket.ReceiveAsync(buffer, default);
            if (result.MessageType == WebSocketMessageType.Close) break;
            text.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;
            MessageReceived(page, Encoding.UTF8.GetString(text.ToArray()));
            text.SetLength(0);
        }
    }
}

/// <summary>Registers the webview services, as MAUI's AddMauiBlazorWebView does.</summary>
public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services.AddBlazorWebView();
}
