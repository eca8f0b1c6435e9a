using Newtonsoft.Json;
using System.Net.Http;
using System.Runtime.InteropServices;

/// <summary>
/// Sends requests through native functions in Tools0.dll, which return a success flag along with
/// the status code and the response body.
/// </summary>
internal sealed partial class HttpToolClient : IRequestClient
{
    private readonly string apiAddress;
    
    private readonly string clientId;
    
    private readonly ISessionFactory3 sessionFactory;

    /// <summary>
    /// new http(s) access method
    /// </summary>
    [DllImport("Tools0.dll", EntryPoint = "HttpAuthenticatedPost", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Unicode)]
    private static extern bool HttpAuthenticatedPost(int proxyMode, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, string host, int port, string path, string authorization, string body, string options,
        out int statusCode, [MarshalAs(UnmanagedType.BStr)] out string content);

    /// <summary>
    /// new http(s) access method
    /// </summary>
    [DllImport("Tools0.dll", EntryPoint = "HttpAuthenticatedGet", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Unicode)]
    private static extern bool HttpAuthenticatedGet(int proxyMode, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, string host, int port, string path, string authorization, string options,
        out int statusCode, [MarshalAs(UnmanagedType.BStr)] out string content);

    /// <summary>
    /// new http method
    /// </summary>
    [DllImport("Tools0.dll", EntryPoint = "HttpGet", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Unicode)]
    private static extern bool HttpGet(int proxyMode, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, string host, int port, string path, string options,
        out int statusCode, [MarshalAs(UnmanagedType.BStr)] out string content);

    /// <summary>
    /// new http method
    /// </summary>
    [DllImport("Tools0.dll", EntryPoint = "HttpPost", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Unicode)]
    private static extern bool HttpPost(int proxyMode, string proxyHost, int proxyPort, string proxyUser, string proxyPassword, string host, int port, string path, string body,
        string options,
        out int statusCode, [MarshalAs(UnmanagedType.BStr)] out string content);

    /// <summary>
    /// HttpOpen class -constructor
    /// </summary>
    /// <param name="apiAddress"></param>
    /// <param name="clientId"></param>
    /// <param name="sessionFactory"></param>
    public HttpToolClient(string apiAddress, string clientId, ISessionFactory3 sessionFactory)
    {
        this.apiAddress = apiAddress;
        this.clientId = clientId;
        this.sessionFactory = sessionFactory;
    }

    /// <summary>
    /// if the call succeeded with a success status, deserialize the content; otherwise return status and content only
    /// </summary>
    /// <param name="httpStateC"></param>
    /// <param name="statusCode"></param>
    /// <param name="content"></param>
    /// <returns></returns>
    private CachedValue<T> CreateResult<T>(bool httpStateC, int statusCode, string content)
    {
        // Data is deserialized only when the native call reports success and the status is 2xx; a
        // body that isn't valid JSON for T makes JsonConvert throw here.
        if (httpStateC &&
            IsSuccessStatus(statusCode))
        {
            CachedValue<T> result = new CachedValue<T>();
            result.SetData(JsonConvert.DeserializeObject<T>(content));
            result.SetRawContent(content);
            result.SetStatusCode(statusCode);
            return result;
        }
                
        // When the call fails the data is left as default(T), but the raw content and status are
        // kept so the caller can inspect the error.
        CachedValue<T> failed = new CachedValue<T>();
        failed.SetData(default(T));
        failed.SetRawContent(content);
        failed.SetStatusCode(statusCode);
        return failed;
    }

    /// <summary>
    /// to check http status code whether ok to move on
    /// </summary>
    /// <param name="statusCode"></param>
    private bool IsSuccessStatus(int statusCode)
    {
        // Only codes 200 through 299 count as success, so redirects and errors all take the
        // failure path.
        return (statusCode >= 200 && statusCode <= 299);
    }
}
