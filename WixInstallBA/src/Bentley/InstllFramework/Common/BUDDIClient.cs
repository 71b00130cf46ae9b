/*
 * Resolves a named service URL by querying a lookup web service with the name and a numeric
 * region, and caches each answer per client instance. GetURL builds the query and, if credentials
 * were given, routes it through a proxy that uses them. It optionally sets Expect: 100-continue,
 * then deserializes the JSON reply into BUDDIResponse and returns its result URL.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;

namespace Bentley.InstllFramework.Common
{
    #region schema classes
    /// <summary>
    /// Deserialization target for the lookup reply; GetURL reads only result.Url from it.
    /// </summary>
    public class BUDDIResponse
    {
        public Request request { get; set; }
        public ResultInfo resultInfo { get; set; }
        public Result result { get; set; }

        public BUDDIResponse()
        {
        }
    }
    #endregion
    public class BUDDIClient
    {
        private static string sBuddiURL = @"https://urls.example/WebService/GetUrl?url={0}&region={1}";
        /// <summary>
        /// Null leaves the service point's Expect100Continue setting unchanged.
        /// </summary>
        private readonly System.Nullable<bool> m_expect100Continue = null;
        private Dictionary<string, string> m_resolvedURLs = new Dictionary<string, string>();

        private int m_region;
        private System.Net.NetworkCredential m_networkCredentials;

        public BUDDIClient(int region = 0, System.Net.NetworkCredential networkCredential = null, bool? expect100Continue = null)
        {
            m_region = region;
            m_networkCredentials = networkCredential;
            m_expect100Continue = expect100Continue;
        }

        public string GetURL(string urlName)
        {
            string sURL = null;
            if (m_resolvedURLs.TryGetValue(urlName, out sURL))
                return sURL;

            // {0} takes the name and {1} the region, so name "X" with region 0 queries
            // url=X&region=0.
            string url = System.String.Format(sBuddiURL, urlName, m_region);

            System.Uri uri = new Uri(url);
            using System.Net.WebClient req = new System.Net.WebClient();
            if (m_networkCredentials != null)
            {
                System.Net.WebProxy proxy = new WebProxy();
                proxy.Credentials = m_networkCredentials;
                req.Proxy = proxy;
            }
            if (m_expect100Continue.HasValue)
            {
                // The service point is shared by later requests to the same host, so this setting
                // outlasts this call.
                ServicePoint spt = ServicePointManager.FindServicePoint(uri);
                spt.Expect100Continue = m_expect100Continue.Value;
            }
            req.Headers.Add("content-type", "application/json");
            string json = req.DownloadString(uri);

            // An empty reply gives null and is not cached, so the next call for that name asks the
            // service again.
            if (string.IsNullOrEmpty(json))
                return null;

            BUDDIResponse buddiRes = JsonConvert.DeserializeObject<BUDDIResponse>(json);
            m_resolvedURLs[urlName] = buddiRes.result.Url;
            return buddiRes.result.Url;
        }
    }
}
