// Stand-in for FiddlerCore's Session (not served): one proxied request and its response, with the members
// the program's handlers use. Written from the program's callers only.
using System.Net.Http.Headers;
using System.Text;

namespace Fiddler;

public class Session
{
    internal Session(string method, Uri uri, bool https, List<KeyValuePair<string, string>> requestHeaders, byte[] requestBody)
    {
        RequestMethod = method;
        RequestUri = uri;
        isHTTPS = https;
        RequestHeaders = requestHeaders;
        RequestBody = requestBody;
    }

    // When true the whole response body is read before BeforeResponse, and what the handler leaves in it is sent.
    // When false the body is streamed to the client and BeforeResponse only sees a copy afterwards.
    public bool bBufferResponse { get; set; }

    public bool isHTTPS { get; }

    public string fullUrl => RequestUri.AbsoluteUri;

    internal string RequestMethod { get; }
    internal Uri RequestUri { get; }
    internal List<KeyValuePair<string, string>> RequestHeaders { get; }
    internal byte[] RequestBody { get; }

    internal int ResponseCode { get; set; }
    internal string ResponseReason { get; set; } = "";
    internal List<KeyValuePair<string, string>> ResponseHeaders { get; } = new();
    internal byte[] ResponseBody { get; set; } = [];

    public string GetResponseBodyAsString() => ResponseEncoding().GetString(ResponseBody).TrimStart('\uFEFF');

    public void utilSetResponseBody(string sBody) => ResponseBody = ResponseEncoding().GetBytes(sBody);

    // The charset named by the response's Content-Type, else UTF-8.
    private Encoding ResponseEncoding()
    {
        foreach (var header in ResponseHeaders)
        {
            if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
            if (MediaTypeHeaderValue.TryParse(header.Value, out var type) && !string.IsNullOrEmpty(type.CharSet))
            {
                try
                {
                    return Encoding.GetEncoding(type.CharSet.Trim('"'));
                }
                catch (ArgumentException)
                {
                }
            }
        }
        return new UTF8Encoding(false);
    }
}
