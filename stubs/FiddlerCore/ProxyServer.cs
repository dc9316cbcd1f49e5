// Stand-in for FiddlerCore's proxy engine (not served): listens on a loopback port, forwards plain HTTP
// requests and CONNECT tunnels (decrypted with a CertMaker certificate when DecryptSSL was asked for)
// upstream with HttpClient, raising BeforeRequest and BeforeResponse; as system proxy it writes the
// Windows proxy values through the registry stand-in and puts the previous ones back on Stop.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

namespace Fiddler;

internal sealed class ProxyServer
{
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

    private static readonly HashSet<string> HopByHop = new(StringComparer.OrdinalIgnoreCase)
    {
        "Connection", "Proxy-Connection", "Keep-Alive", "Proxy-Authorization", "Proxy-Authenticate", "TE", "Trailer",
        "Transfer-Encoding", "Upgrade", "Content-Length", "Expect", "Host", "Accept-Encoding",
    };

    private readonly FiddlerCoreStartupSettings _settings;
    private readonly CancellationTokenSource _stop = new();
    private readonly ConcurrentDictionary<TcpClient, byte> _clients = new();
    private readonly HttpClient _http;
    private TcpListener? _listener;
    private bool _registered;
    private object? _oldEnable, _oldServer;

    public ProxyServer(FiddlerCoreStartupSettings settings)
    {
        _settings = settings;
        _http = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = false,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
            ConnectCallback = async (context, token) => await ConnectUpstream(context.DnsEndPoint.Host, context.DnsEndPoint.Port, token),
            RequestHeaderEncodingSelector = (_, _) => Encoding.Latin1,
            ResponseHeaderEncodingSelector = (_, _) => Encoding.Latin1,
            SslOptions = new SslClientAuthenticationOptions { RemoteCertificateValidationCallback = ValidateUpstream },
        }) { Timeout = Timeout.InfiniteTimeSpan };
    }

    public void Start()
    {
        if (_settings.OptimizeThreadPool)
        {
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.SetMinThreads(Math.Max(workers, 64), Math.Max(io, 64));
        }
        _listener = new TcpListener(IPAddress.Loopback, _settings.ListenPort);
        _listener.Start();
        try
        {
            if (_settings.RegisterAsSystemProxy) RegisterSystemProxy();
        }
        catch
        {
            _listener.Stop();
            throw;
        }
        _ = AcceptLoop(_listener);
    }

    public void Stop()
    {
        _stop.Cancel();
        _listener?.Stop();
        foreach (var client in _clients.Keys) client.Dispose();
        _http.Dispose();
        if (_registered) RestoreSystemProxy();
    }

    private void RegisterSystemProxy()
    {
        using var key = Registry.CurrentUser.CreateSubKey(InternetSettings);
        _oldEnable = key.GetValue("ProxyEnable");
        _oldServer = key.GetValue("ProxyServer");
        key.SetValue("ProxyEnable", 1);
        key.SetValue("ProxyServer", $"127.0.0.1:{((IPEndPoint)_listener!.LocalEndpoint).Port}");
        _registered = true;
    }

    private void RestoreSystemProxy()
    {
        using var key = Registry.CurrentUser.CreateSubKey(InternetSettings);
        if (_oldEnable != null) key.SetValue("ProxyEnable", _oldEnable);
        else key.DeleteValue("ProxyEnable", false);
        if (_oldServer != null) key.SetValue("ProxyServer", _oldServer);
        else key.DeleteValue("ProxyServer", false);
        _registered = false;
    }

    private async Task AcceptLoop(TcpListener listener)
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        _clients[client] = 0;
        try
        {
            using (client)
                await HandleRequests(new HttpStream(client.GetStream()), null);
        }
        catch (Exception)
        {
            // The client or the upstream went away; the connection just ends.
        }
        finally
        {
            _clients.TryRemove(client, out _);
        }
    }

    // Reads requests off one client connection (or one decrypted tunnel to tunnelTarget) until it closes.
    private async Task HandleRequests(HttpStream stream, string? tunnelTarget)
    {
        var token = _stop.Token;
        while (true)
        {
            var line = await stream.ReadLineAsync(token);
            if (line == null) return;
            if (line.Length == 0) continue;
            var parts = line.Split(' ', 3);
            var headers = await ReadHeaders(stream, token);
            if (parts.Length != 3)
            {
                await WriteError(stream, 400, "Bad Request", "Malformed request line.", false);
                return;
            }
            var (method, target, version) = (parts[0], parts[1], parts[2]);
            if (tunnelTarget == null && method.Equals("CONNECT", StringComparison.OrdinalIgnoreCase))
            {
                await Connect(stream, target);
                return;
            }
            Uri? uri = null;
            if (Uri.TryCreate(target, UriKind.Absolute, out var absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https"))
                uri = absolute;
            else if (tunnelTarget != null && target.StartsWith('/'))
                Uri.TryCreate("https://" + (Header(headers, "Host") ?? tunnelTarget) + target, UriKind.Absolute, out uri);
            if (uri == null)
            {
                await WriteError(stream, 400, "Bad Request", "A proxy request needs an absolute URL.", false);
                return;
            }
            var connection = Header(headers, "Proxy-Connection") ?? Header(headers, "Connection");
            var keepAlive = connection == null
                ? version.Equals("HTTP/1.1", StringComparison.OrdinalIgnoreCase)
                : connection.Contains("keep-alive", StringComparison.OrdinalIgnoreCase);
            if (Header(headers, "Expect")?.Equals("100-continue", StringComparison.OrdinalIgnoreCase) == true)
                await WriteAscii(stream, "HTTP/1.1 100 Continue\r\n\r\n", token);
            var body = await ReadBody(stream, headers, token);

            var session = new Session(method, uri, tunnelTarget != null, headers, body);
            FiddlerApplication.RaiseBeforeRequest(session);
            if (!await Forward(session, stream, keepAlive)) return;
            if (!keepAlive) return;
        }
    }

    // Answers a CONNECT: decrypts the tunnel with a certificate for its host, or relays it blind.
    private async Task Connect(HttpStream stream, string target)
    {
        var token = _stop.Token;
        if (!TrySplitHostPort(target, out var host, out var port))
        {
            await WriteError(stream, 400, "Bad Request", "CONNECT needs host:port.", false);
            return;
        }
        if (_settings.DecryptSSL)
        {
            await WriteAscii(stream, "HTTP/1.1 200 Connection Established\r\n\r\n", token);
            await using var tls = new SslStream(stream, false);
            await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = CertMaker.GetCertificateFor(host),
                ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
            }, token);
            await HandleRequests(new HttpStream(tls), port == 443 ? host : target);
            return;
        }
        Stream upstream;
        try
        {
            upstream = await ConnectUpstream(host, port, token);
        }
        catch (Exception ex)
        {
            await WriteError(stream, 502, "Bad Gateway", ex.Message, false);
            return;
        }
        await using (upstream)
        {
            await WriteAscii(stream, "HTTP/1.1 200 Connection Established\r\n\r\n", token);
            await Task.WhenAny(stream.CopyToAsync(upstream, token), upstream.CopyToAsync(stream, token));
        }
    }

    // Sends the session upstream and answers the client; false when the connection cannot go on.
    private async Task<bool> Forward(Session session, HttpStream client, bool keepAlive)
    {
        var token = _stop.Token;
        using var request = new HttpRequestMessage(new HttpMethod(session.RequestMethod), session.RequestUri);
        if (session.RequestBody.Length > 0 || Header(session.RequestHeaders, "Content-Length") != null)
            request.Content = new ByteArrayContent(session.RequestBody);
        foreach (var (name, value) in session.RequestHeaders)
        {
            if (HopByHop.Contains(name)) continue;
            if (!request.Headers.TryAddWithoutValidation(name, value)) request.Content?.Headers.TryAddWithoutValidation(name, value);
        }

        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            await WriteError(client, 502, "Bad Gateway", ex.Message, keepAlive);
            return true;
        }
        using (response)
        {
            session.ResponseCode = (int)response.StatusCode;
            session.ResponseReason = response.ReasonPhrase ?? "";
            foreach (var header in response.Headers.NonValidated.Concat(response.Content.Headers.NonValidated))
            {
                if (HopByHop.Contains(header.Key)) continue;
                foreach (var value in header.Value) session.ResponseHeaders.Add(new(header.Key, value));
            }
            var noBody = session.RequestMethod.Equals("HEAD", StringComparison.OrdinalIgnoreCase) || session.ResponseCode is 204 or 304 || session.ResponseCode < 200;
            if (noBody)
            {
                FiddlerApplication.RaiseBeforeResponse(session);
                await WriteHead(client, session, response.Content.Headers.ContentLength, false, keepAlive, token);
                return true;
            }
            if (session.bBufferResponse)
            {
                session.ResponseBody = await response.Content.ReadAsByteArrayAsync(token);
                FiddlerApplication.RaiseBeforeResponse(session);
                await WriteHead(client, session, session.ResponseBody.Length, false, keepAlive, token);
                await client.WriteAsync(session.ResponseBody, token);
                await client.FlushAsync(token);
                return true;
            }
            // Streamed: the client gets the body as it comes; the handler sees a copy once it is done.
            var length = response.Content.Headers.ContentLength;
            await WriteHead(client, session, length, length == null, keepAlive, token);
            var copy = new MemoryStream();
            await using (var body = await response.Content.ReadAsStreamAsync(token))
            {
                var buffer = new byte[16384];
                int read;
                while ((read = await body.ReadAsync(buffer, token)) > 0)
                {
                    copy.Write(buffer, 0, read);
                    if (length == null) await WriteAscii(client, $"{read:X}\r\n", token);
                    await client.WriteAsync(buffer.AsMemory(0, read), token);
                    if (length == null) await WriteAscii(client, "\r\n", token);
                }
            }
            if (length == null) await WriteAscii(client, "0\r\n\r\n", token);
            await client.FlushAsync(token);
            session.ResponseBody = copy.ToArray();
            FiddlerApplication.RaiseBeforeResponse(session);
            return true;
        }
    }

    private static async Task WriteHead(Stream client, Session session, long? length, bool chunked, bool keepAlive, CancellationToken token)
    {
        var head = new StringBuilder($"HTTP/1.1 {session.ResponseCode} {session.ResponseReason}\r\n");
        foreach (var (name, value) in session.ResponseHeaders) head.Append(name).Append(": ").Append(value).Append("\r\n");
        if (length != null) head.Append("Content-Length: ").Append(length.Value).Append("\r\n");
        if (chunked) head.Append("Transfer-Encoding: chunked\r\n");
        head.Append(keepAlive ? "Connection: keep-alive\r\n" : "Connection: close\r\n").Append("\r\n");
        await client.WriteAsync(Encoding.Latin1.GetBytes(head.ToString()), token);
    }

    private async Task WriteError(Stream client, int code, string reason, string message, bool keepAlive)
    {
        var body = Encoding.UTF8.GetBytes($"FiddlerCore stand-in: {message}");
        await WriteAscii(client, $"HTTP/1.1 {code} {reason}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {body.Length}\r\n" +
                                 (keepAlive ? "Connection: keep-alive\r\n\r\n" : "Connection: close\r\n\r\n"), _stop.Token);
        await client.WriteAsync(body, _stop.Token);
        await client.FlushAsync(_stop.Token);
    }

    private static Task WriteAscii(Stream stream, string text, CancellationToken token) => stream.WriteAsync(Encoding.Latin1.GetBytes(text), token).AsTask();

    private static async Task<List<KeyValuePair<string, string>>> ReadHeaders(HttpStream stream, CancellationToken token)
    {
        var headers = new List<KeyValuePair<string, string>>();
        while (await stream.ReadLineAsync(token) is { Length: > 0 } line)
        {
            var colon = line.IndexOf(':');
            if (colon > 0) headers.Add(new(line[..colon].Trim(), line[(colon + 1)..].Trim()));
            if (headers.Count > 500) throw new IOException("Too many headers.");
        }
        return headers;
    }

    private static async Task<byte[]> ReadBody(HttpStream stream, List<KeyValuePair<string, string>> headers, CancellationToken token)
    {
        if (Header(headers, "Transfer-Encoding")?.Contains("chunked", StringComparison.OrdinalIgnoreCase) == true)
        {
            var body = new MemoryStream();
            while (true)
            {
                var sizeLine = await stream.ReadLineAsync(token) ?? throw new EndOfStreamException();
                var size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
                if (size == 0)
                {
                    while (await stream.ReadLineAsync(token) is { Length: > 0 }) { }
                    return body.ToArray();
                }
                var chunk = new byte[size];
                await stream.ReadExactlyAsync(chunk, token);
                body.Write(chunk);
                await stream.ReadLineAsync(token);
            }
        }
        if (long.TryParse(Header(headers, "Content-Length"), out var length) && length > 0)
        {
            var body = new byte[length];
            await stream.ReadExactlyAsync(body, token);
            return body;
        }
        return [];
    }

    private static string? Header(List<KeyValuePair<string, string>> headers, string name)
    {
        foreach (var (key, value) in headers)
            if (key.Equals(name, StringComparison.OrdinalIgnoreCase)) return value;
        return null;
    }

    private static bool TrySplitHostPort(string target, out string host, out int port)
    {
        var colon = target.LastIndexOf(':');
        host = colon > 0 ? target[..colon].Trim('[', ']') : target;
        port = 443;
        return colon < 0 || (int.TryParse(target[(colon + 1)..], out port) && port is > 0 and < 65536);
    }

    // Connects to the upstream host, over IPv4 only unless CONFIG.EnableIPv6.
    private static async ValueTask<Stream> ConnectUpstream(string host, int port, CancellationToken token)
    {
        var addresses = IPAddress.TryParse(host, out var literal) ? [literal] : await Dns.GetHostAddressesAsync(host, token);
        if (!CONFIG.EnableIPv6) addresses = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        if (addresses.Length == 0) throw new SocketException((int)SocketError.HostNotFound);
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            await socket.ConnectAsync(addresses, port, token);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
        return new NetworkStream(socket, true);
    }

    // An upstream certificate passes when it validates, when CONFIG says to ignore errors, or when the host is on loopback.
    private static bool ValidateUpstream(object sender, System.Security.Cryptography.X509Certificates.X509Certificate? certificate,
        System.Security.Cryptography.X509Certificates.X509Chain? chain, SslPolicyErrors errors)
    {
        if (errors == SslPolicyErrors.None || CONFIG.IgnoreServerCertErrors) return true;
        var host = (sender as SslStream)?.TargetHostName;
        if (string.IsNullOrEmpty(host)) return false;
        if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase)) return true;
        try
        {
            var addresses = IPAddress.TryParse(host.Trim('[', ']'), out var literal) ? [literal] : Dns.GetHostAddresses(host);
            return addresses.Length > 0 && addresses.All(IPAddress.IsLoopback);
        }
        catch (SocketException)
        {
            return false;
        }
    }
}

// A stream over a client connection that can also read header lines; bytes read ahead are served first.
internal sealed class HttpStream(Stream inner) : Stream
{
    private readonly byte[] _buffer = new byte[16384];
    private int _position, _length;

    public async Task<string?> ReadLineAsync(CancellationToken token)
    {
        var line = new List<byte>();
        while (true)
        {
            if (_position == _length)
            {
                _position = 0;
                _length = await inner.ReadAsync(_buffer, token);
                if (_length == 0) return line.Count == 0 ? null : Encoding.Latin1.GetString(line.ToArray());
            }
            var b = _buffer[_position++];
            if (b == '\n') return Encoding.Latin1.GetString(line.ToArray()).TrimEnd('\r');
            line.Add(b);
            if (line.Count > 65536) throw new IOException("Header line too long.");
        }
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default)
    {
        if (_position == _length) return await inner.ReadAsync(buffer, token);
        var count = Math.Min(buffer.Length, _length - _position);
        _buffer.AsMemory(_position, count).CopyTo(buffer);
        _position += count;
        return count;
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) => ReadAsync(buffer.AsMemory(offset, count), token).AsTask();

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_position == _length) return inner.Read(buffer, offset, count);
        count = Math.Min(count, _length - _position);
        Array.Copy(_buffer, _position, buffer, offset, count);
        _position += count;
        return count;
    }

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken token = default) => inner.WriteAsync(buffer, token);
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token) => inner.WriteAsync(buffer, offset, count, token);
    public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
    public override void Flush() => inner.Flush();
    public override Task FlushAsync(CancellationToken token) => inner.FlushAsync(token);
    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing) inner.Dispose();
        base.Dispose(disposing);
    }
}
