using System.Collections.Generic;

namespace Bentley.InstllFramework.Common
{
    /// <summary>
    /// Contains the BUDDI request only inputs which is send to BUDDI API
    /// </summary>
    public class Input
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Contains the BUDDI request which is send to BUDDI API
    /// </summary>
    public class Request
    {
        public string RequestId { get; set; }

        public List<Input> Inputs { get; set; }
    }

    /// <summary>
    /// Contains the returned BUDDI result information
    /// </summary>
    public class ResultInfo
    {
        public int ResultCount { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Contains the buddi result only outputs
    /// </summary>
    public class Result
    {
        public string Url { get; set; }
    }

    /// <summary>
    ///  Contains the BUDDI response which is returned from BUDDI Server
    /// </summary>
    public class BuddiResponse
    {
        public Request Request { get; set; }

        public ResultInfo ResultInfo { get; set; }

        public Result Result { get; set; }

    }

    /// <summary>
    /// Forms short download links directly; no request is made to the directory service.
    /// </summary>
    public class BuddiClient
    {
        private readonly int _region;
        public const string BuddiUrl = "https://directory.example/WebService/GetUrl?url={0}&region={1}";
        public const string AkaDomain = "links.example";
        /// <summary>
        /// Scheme and host of the short links: the appSettings value BuddiLinkHost of the
        /// application config, else https://links.example.
        /// </summary>
        private static readonly string s_linkHost = System.Configuration.ConfigurationManager.AppSettings["BuddiLinkHost"] ?? "https://" + AkaDomain;
		
        public BuddiClient(int region = 0)
        {
            _region = region;
        }

        public string GetUrl(string buddiKey)
        {
			return string.Format("{0}/{1}/{2}", s_linkHost, buddiKey, _region);
        }
    }
}
