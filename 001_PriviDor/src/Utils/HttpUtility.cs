using System.Net;

namespace PriviDor.Utils
{
    /// <summary>
    /// URL encoding of query values, as the phone's System.Net.HttpUtility does it.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }

        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
