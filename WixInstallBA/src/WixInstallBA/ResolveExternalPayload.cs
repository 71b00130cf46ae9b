/*
 * Resolves download locations for external payloads and prerequisites over the network, through
 * one lazily created instance. Initialize runs once: it reads a region code, loads saved proxy
 * credentials and probes a shortener service through BuddiClient. The probe's outcome sets
 * IsInternet, and every public lookup checks it before doing any network work. A proxy protocol
 * error raises ProxyAuthenticationNeeded and creates a static wait event. In non-silent runs,
 * lookups block on that event until a later successful probe, or dispatcher shutdown, clears it.
 * Payload lookups map a package id to a payload Guid from a text file, then query an external
 * resolver and, in some cases, an internal one, with retries.
 */
using Bentley.InstllFramework.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using WixToolset.BootstrapperApplicationApi;
namespace WixInstallBA
{
    public class ResolveExternalPayload
    {
        /// <summary>
        /// Pause used by every retry loop here. With MaxConnectRetry at 3, a loop that keeps
        /// failing makes four attempts and sleeps three times, about three seconds in all.
        /// </summary>
        private static readonly TimeSpan s_retryDelay = TimeSpan.FromSeconds(1);
        private static SetupModel SetupModel => WixInstallBA.SetupModel;
        private static SetupViewModel SetupViewModel => WixInstallBA.SetupViewModel;
        private static System.Windows.Threading.Dispatcher WixInstallBADispatcher => WixInstallBA.WixInstallBADispatcher;
        /// <summary>
        /// Non-null while a proxy prompt is pending. It is static, so all code paths share the same
        /// wait. TryBuddiConnection creates it unsignalled, and ClearWaitForProxyAuthentication
        /// sets it and then nulls it.
        /// </summary>
        private static ManualResetEvent s_waitingForProxy = null;
        private static readonly object s_instanceLock = new object();
        /// <summary>
        /// Maps a lower-cased package id to its payload Guid. It is filled once, on the first
        /// lookup, and stays empty if the mapping file is missing or cannot be opened.
        /// </summary>
        private Dictionary<string, Guid> _packageIdVsPayloadIdMapping;
        private BuddiClient _buddiClient;
        private const string PayloadUrlKey = "ODPayloadPathResolverExternal";
        private const string PayloadUrlKeyInternal = "ODPayloadPathResolverInternal";
        private const string PackageKeyMappingFileName = "extRes.bin";
        private const string BuddiRegionCodePropertyName = "BeIFBuddiRegionCode";
        private const string UseInternalResolverPropertyName = "BeIFUseInternalResolver";
        private const int MaxConnectRetry = 3;
        /// <summary>
        /// Static, so across the whole process only the first header set built during a layout run
        /// carries the depimage header.
        /// </summary>
        private static bool s_layoutCreationFlagged = false;
        /// <summary>
        /// Raised with null event args on the first proxy protocol error, just before the wait
        /// event is created.
        /// </summary>
        public EventHandler<EventArgs> ProxyAuthenticationNeeded;
        private NetworkCredential _networkCredentials;
        private int _buddiRegionCode;
        /// <summary>
        /// Counts proxy protocol errors across probes; it is used only in log messages.
        /// </summary>
        private uint _proxyRetries;
        /// <summary>
        /// Null when BeExpect100Continue is unset or empty, which leaves the framework default in
        /// place; otherwise it is true only for the exact value "1".
        /// </summary>
        private readonly bool? _expect100Continue;
        /// <summary>
        /// True only while a prompt is pending and the last probe found no connection.
        /// </summary>
        public bool WaitingForProxyAuthentication { get => s_waitingForProxy != null && !IsInternet; }
        /// <summary>
        /// Reachable only through Instance, so all callers share one connection state and one
        /// mapping table.
        /// </summary>
        private ResolveExternalPayload()
        {
            IsInternet = false;
            string expect100Continue = SetupModel.SafeStringVariable("BeExpect100Continue");
            if (!string.IsNullOrEmpty(expect100Continue))
                _expect100Continue = expect100Continue == "1";
        }

        public bool IsInternet { get; private set; }

        static ResolveExternalPayload s_instance;
        /// <summary>
        /// The lock ensures that concurrent first accesses still create exactly one instance.
        /// </summary>
        public static ResolveExternalPayload Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    return s_instance ?? (s_instance = new ResolveExternalPayload());
                }
            }
        }

        private bool _isInitialized = false;
        /// <summary>
        /// The flag is set before the work runs, so a probe that fails here is not repeated by
        /// later calls. Any further attempt has to go through TryBuddiConnection directly.
        /// </summary>
        internal void Initialize()
        {
            lock (this)
            {
                if (_isInitialized)
                    return;

                _isInitialized = true;
                s_instance.ResolveBuddiRegionCode();
                // On shutdown, any pending proxy wait is released so that blocked lookups can
                // return.
                WixInstallBADispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
                var credentials = ProxyCredentialsStore.LoadCredentials();
                s_instance.TryBuddiConnection(credentials);
                SetupViewModel.IsInternetDownload = true;
            }
        }

        /// <summary>
        /// A bundle property takes precedence over the environment variable. An unparsable value is
        /// logged and leaves the code at its previous value, 0 by default; for example "abc" leaves
        /// 0, while "103" gives 103.
        /// </summary>
        private void ResolveBuddiRegionCode()
        {
            string regionCode = SetupModel.SafeStringVariable(BuddiRegionCodePropertyName);
            if (string.IsNullOrEmpty(regionCode))
                regionCode = Environment.GetEnvironmentVariable(BuddiRegionCodePropertyName);

            if (!string.IsNullOrEmpty(regionCode))
            {
                SetupModel.Engine.Log(LogLevel.Standard, "BUDDI Region Code values is " + regionCode);
                try
                {
                    _buddiRegionCode = Convert.ToInt32(regionCode);
                }
                catch(Exception ex)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, string.Format("Failed to parse BUDDI Region Code {0}. Error {1}",  regionCode, ex));
                }
            }
        }

        /// <summary>
        /// Probes connectivity by fetching the redirect target of the PayloadUrlKey url. It does
        /// nothing while a client is held, so only after a failed probe, which drops the client,
        /// can a new call retry, for example with credentials the user has just entered.
        /// </summary>
        public void TryBuddiConnection(NetworkCredential networkCredentials = null)
        {
            if (_buddiClient != null)
                return;

            _networkCredentials = Credentials(networkCredentials);
            if (_networkCredentials != null)
            {
                // Credentials set on the default proxy apply process-wide, so the later WebClient
                // and prerequisite service calls use them as well.
                WebRequest.DefaultWebProxy.Credentials = _networkCredentials;
                SetupModel.Engine.Log(LogLevel.Standard, "Use credentials for UserName " + _networkCredentials.UserName);
            }

            _buddiClient = new BuddiClient(_buddiRegionCode);
            // The counter advances inside the body so that the first pass skips the delay, giving
            // at most four attempts. Only an empty or null redirect makes the loop continue; any
            // exception ends it.
            for (int retryCount = 0; retryCount <= MaxConnectRetry;)
            {
                if (retryCount != 0)
                {
                    SetupModel.Engine.Log(LogLevel.Error, "TryBUDDIConnection: No Internet Connection. Waiting for one second");
                    System.Threading.Thread.Sleep(s_retryDelay);
                }

                retryCount++;
                try
                {
                    SetupModel.Engine.Log(LogLevel.Standard, string.Format("Trying to get BUDDI shortener redirect. Retry Count = {0}.", retryCount));
                    String redirect = GetNextRedirect(_buddiClient.GetUrl(PayloadUrlKey));
                    IsInternet = !string.IsNullOrEmpty(redirect);
                    if (IsInternet)
                        break;
                }
                catch (WebException webException)
                {
                    _buddiClient = null;
                    // ProtocolError means the server answered with an error status, such as a
                    // proxy authentication challenge. The first such error raises the event and
                    // creates the wait; a second one while a wait is already pending is rethrown
                    // to the caller.
                    if (webException.Status == WebExceptionStatus.ProtocolError)
                    {
                        _proxyRetries++;
                        SetupModel.Engine.Log(LogLevel.Error, string.Format("TryBUDDIConnection: Proxy Retry: {1}, ProtocolException {0}.",
                                        webException.Message,
                                        _proxyRetries));
                        if (s_waitingForProxy == null)
                        {
                            if (ProxyAuthenticationNeeded != null)
                                ProxyAuthenticationNeeded(this, null);

                            s_waitingForProxy = new ManualResetEvent(false);
                        }
                        else
                        {
                            SetupModel.Engine.Log(LogLevel.Standard, string.Format("TryBUDDIConnection: Proxy Retry: {1}, ProtocolException {0}. Already waiting for proxy authentication. Avoiding second time call back.", webException.Message, _proxyRetries));
                            throw;
                        }
                    }
                    else
                    {
                        SetupModel.Engine.Log(LogLevel.Error, "TryBUDDIConnection: WebException " + webException.Message);
                    }

                    break;
                }
                catch (Exception ex)
                {
                    _buddiClient = null;
                    SetupModel.Engine.Log(LogLevel.Error, "TryBUDDIConnection: Network Exception " + ex.Message);
                    break;
                }
            }

            // Attempts that all came back without a redirect are a failure too.
            if (!IsInternet)
                _buddiClient = null;

            // A successful probe with new credentials releases lookups blocked in
            // WaitForProxyAuthentication.
            if (s_waitingForProxy != null && IsInternet)
                ClearWaitForProxyAuthentication();
        }

        /// <summary>
        /// Returns the Location header of a single hop without following it. It returns null when
        /// the header is absent or on errors other than protocol errors, and empty when internet
        /// use is restricted. Protocol errors propagate so that TryBuddiConnection can detect proxy
        /// challenges.
        /// </summary>
        public static string GetNextRedirect(string url)
        {
            if (SetupModel.IsActionInternetRestricted("GetNextRedirect"))
            {
                SetupModel.DisplayRestrictedInternetError("GetNextRedirect");
                return string.Empty;
            }

            try
            {
                SetupModel.Engine.Log(LogLevel.Standard, "Trying to get next redirect for " + url);
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Automatic redirects are off, so the response received is the redirect itself and
                // still carries its Location header.
                request.AllowAutoRedirect = false;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The header is read before Close, since a closed response's headers throw.
                string location = response.Headers["Location"];
                response.Close();
                return location;
            }
            catch (WebException webException)
            {
                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Standard,
                    string.Format("Failed to get next redirect for {0} with error {1}", url, ex));
            }

            return null;
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            ClearWaitForProxyAuthentication();
        }

        /// <summary>
        /// The event is set before it is nulled, so any WaitOne in progress returns at once, and
        /// the null then ends the waiting loop.
        /// </summary>
        private void ClearWaitForProxyAuthentication()
        {
            try
            {
                if (s_waitingForProxy != null)
                {
                    s_waitingForProxy.Set();
                    s_waitingForProxy = null;
                }
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("ClearWaitForProxyAuthentication: Failed clear proxy authentication wait. Error {0}", ex));
            }
        }

        /// <summary>
        /// Polls every 250 ms and leaves when the event is cleared or the installation is
        /// cancelled. A signal only ends the current poll early; the null check is what ends the
        /// loop.
        /// </summary>
        private void WaitForProxyAuthentication()
        {
            try
            {
                SetupModel.Engine.Log(LogLevel.Error, "WaitForProxyAuthentication: Waiting for proxy authentication");
                while (!SetupModel.IsInstallationCancelled && s_waitingForProxy != null)
                    s_waitingForProxy.WaitOne(TimeSpan.FromMilliseconds(250));
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("WaitForProxyAuthentication: Failed to wait for proxy authentication. Error {0}", ex));
            }
        }

        /// <summary>
        /// Region codes 102 and 103 each select their own key; any other value, including the
        /// default 0, selects the third.
        /// </summary>
        private string GetServiceApiKey()
        {
            switch (_buddiRegionCode)
            {
                case 102: return "QA_SERVICE_API_KEY_PLACEHOLDER";
                case 103: return "DEV_SERVICE_API_KEY_PLACEHOLDER";
                default: return "PROD_SERVICE_API_KEY_PLACEHOLDER";
            }
        }
        /// <summary>
        /// Reads lines of the form packageId=guid. Keys are trimmed and lower-cased, a later
        /// duplicate overwrites an earlier one, and a malformed line is logged and skipped without
        /// stopping the rest. Only the first two parts of the split are used, so "a=g=x" still
        /// reads g as the Guid. The dictionary is assigned before reading, so a file that fails to
        /// open is not retried.
        /// </summary>
        private void LoadPacakgeIdVsPayloadIDMapping()
        {
            if (_packageIdVsPayloadIdMapping == null)
            {
                _packageIdVsPayloadIdMapping = new Dictionary<string, Guid>();
                string file = Path.Combine(SetupModel.SafeStringVariable("WixExtractedTempFolder"), PackageKeyMappingFileName);
                if (File.Exists(file))
                {
                    try
                    {
                        SetupModel.Engine.Log(LogLevel.Standard, "Opening the mapping file at " + file);
                        using (StreamReader streamReader = new StreamReader(file))
                        {
                            while (!streamReader.EndOfStream)
                            {
                                string line = streamReader.ReadLine();
                                SetupModel.Engine.Log(LogLevel.Standard, "Parsing ExtPayloadId for " + line);
                                line = line.Trim();
                                try
                                {
                                    if (line.Contains("="))
                                    {
                                        string[] nameValuePair = line.Split('=');
                                        if (nameValuePair.Count() >= 2)
                                        {
                                            Guid payloadId = new Guid(nameValuePair[1].Trim());
                                            string packageId = nameValuePair[0].Trim();
                                            if (!string.IsNullOrEmpty(packageId))
                                                _packageIdVsPayloadIdMapping[packageId.ToLower()] = payloadId;
                                        }
                                        else
                                        SetupModel.Engine.Log(LogLevel.Standard, "The line do not contain any name value pair. Splint is less than 2, " + line);
                                    }
                                    else
                                    {
                                        SetupModel.Engine.Log(LogLevel.Standard, "The line do not contain any name value pair, " + line);
                                    }
                                }
                                catch (Exception lineReadException)
                                {
                                    SetupModel.Engine.Log(LogLevel.Error, string.Format("Failed to read name value pair from, {0}. Error {1}", line, lineReadException));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SetupModel.Engine.Log(LogLevel.Error, string.Format("Failed to open file at {0} Error {1}", file, ex));
                    }
                }
                else
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "External resource file " + file + " doesn't exist");
                }
            }
        }

        private Guid GetPayloadGuid(string payloadPackageId)
        {
            LoadPacakgeIdVsPayloadIDMapping();
            Guid payloadGuid;
            // An unknown id gives Guid.Empty, which the callers treat as having no mapping.
            return (_packageIdVsPayloadIdMapping.TryGetValue(payloadPackageId.ToLower(), out payloadGuid)) ? payloadGuid : Guid.Empty;
        }

        /// <summary>
        /// Returns empty when there is no connection, null for an unmapped id, and otherwise the
        /// resolver's result, which is itself empty when every attempt fails.
        /// </summary>
        internal string GetPayloadUrl(string payloadPackageId)
        {
            Initialize();
            // The lock serialises lookups on the shared instance, so only one caller at a time
            // waits for the proxy prompt and then queries the resolver.
            lock (this)
            {
                // Blocks while a proxy prompt is pending, so the connection state read next
                // reflects the new credentials.
                // A silent run has no page to ask, so it goes on without the wait.
                if (!WixInstallBA.RunningSilent)
                    WaitForProxyAuthentication();
                if (!IsInternet)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "No Internet Connection, cannot resolve url for PackageId " + payloadPackageId);
                    return string.Empty;
                }

                Guid payloadGuid = GetPayloadGuid(payloadPackageId);
                return (payloadGuid == Guid.Empty) ? null : GetPayloadDownloadLink(payloadGuid);
            }
        }

        /// <summary>
        /// Unlike the string overload, this returns null rather than empty when there is no
        /// connection. Guid.Empty also gives null.
        /// </summary>
        internal string GetPayloadUrl(Guid payloadPackageId)
        {
            Initialize();
            lock (this)
            {
                if (!WixInstallBA.RunningSilent)
                    WaitForProxyAuthentication();
                if (!IsInternet)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, string.Format("No Internet Connection, cannot resolve URL for PackageId '{0}'", payloadPackageId));
                    return null;
                }
                return (payloadPackageId != Guid.Empty) ? GetPayloadDownloadLink(payloadPackageId) : null;
            }
        }

        /// <summary>
        /// Returns the client's url for any key, or empty when there is no connection.
        /// </summary>
        internal string ResolveKburl(string buddiKey)
        {
            Initialize();
            lock (this)
            {
                if (!WixInstallBA.RunningSilent)
                    WaitForProxyAuthentication();

                if (!IsInternet)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "No Internet Connection, cannot resolve url for Key " + buddiKey);
                    return string.Empty;
                }
                // IsInternet is true only while a client is held, because every failed probe drops
                // the client; so the client cannot be null here.
                return _buddiClient.GetUrl(buddiKey);
            }
        }
        /// <summary>
        /// Headers always include the content type and the API key. When the bundle provider key is
        /// missing, the bsid and depimage headers are left out.
        /// </summary>
        private Dictionary<string, string> GetHeaders()
        {
            var headers = new Dictionary<string, string>
            {
                { "content-type", "application/json" },
                { "API_KEY", GetServiceApiKey() }
            };

            const string wixBundleProviderKey = "WixBundleProviderKey";
            var bsid = SetupModel.SafeStringVariable(wixBundleProviderKey);
            if (string.IsNullOrEmpty(bsid))
            {
                SetupModel.Engine.Log(LogLevel.Error, "SetHeaders (): Cannot resolve bundle provider key");
                return headers;
            }

            headers.Add("bsid", bsid);
            SetupModel.Engine.Log(LogLevel.Error, "SetHeaders (): Added bootstrapper id in header, " + bsid);

            // "depimage" header is to tell BUDDI is the request is for deployment image creation
            if (!s_layoutCreationFlagged && SetupModel.PlannedAction == LaunchAction.Layout)
            {
                // The flag is static, so later requests in the same layout run omit the header.
                s_layoutCreationFlagged = true;
                SetupModel.Engine.Log(LogLevel.Error, "SetHeaders (): Flagged the installer for deployment image");
                headers.Add("depimage", bsid);
            }

            return headers;
        }

        /// <summary>
        /// Tries the external resolver first. The internal resolver is tried only when the user's
        /// domain name equals the one checked here, or when BeIFUseInternalResolver is set to any
        /// non-empty value as a property or environment variable. Returns empty when internet use
        /// is restricted or every attempt fails.
        /// </summary>
        private string GetPayloadDownloadLink(Guid payloadId)
        {
            if(SetupModel.IsActionInternetRestricted("GetPayloadDownloadLink"))
            {
                SetupModel.DisplayRestrictedInternetError("GetPayloadDownloadLink");
                return string.Empty;
            }

            bool fInternalHost = Environment.UserDomainName.Equals("bentley", StringComparison.OrdinalIgnoreCase);
            SetupModel.Engine.Log(LogLevel.Standard, "UserDomainName: " + Environment.UserDomainName);

            bool forceInternalResolver = !string.IsNullOrEmpty(SetupModel.SafeStringVariable(UseInternalResolverPropertyName)) || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(UseInternalResolverPropertyName));
            string externalUrl = GetPayloadDownloadLinkWithRetries(payloadId, false/*useInternalResolver*/);
            if (! string.IsNullOrEmpty(externalUrl))
                return externalUrl;

            if (!fInternalHost && !forceInternalResolver)
                return string.Empty;

            // Try internal resolver.
            return GetPayloadDownloadLinkWithRetries(payloadId, true/*useInternalResolver*/);
        }

        /// <summary>
        /// Makes up to four calls with one-second pauses between them, and treats an empty result
        /// as a failure; if all four fail, about three seconds of waiting are added to the request
        /// time.
        /// </summary>
        private string GetPayloadDownloadLinkWithRetries(Guid payloadId, bool useInternalResolver)
        {
            string logString = useInternalResolver ? "internal" : "external";
            for (int retryCount = 0; retryCount <= MaxConnectRetry; retryCount++)
            {
                if (retryCount != 0)
                {
                    SetupModel.Engine.Log(LogLevel.Standard,
                        string.Format("Retry URL for PayloadId = {0}, Resolver = {1}, RetryCount = {2}. Waiting and retrying...", payloadId, logString, retryCount));
                    Thread.Sleep(s_retryDelay);
                }

                SetupModel.Engine.Log(LogLevel.Standard,
                    string.Format("Fetching Download URL for PayloadId = {0}, Resolver = {1}, RetryCount = {2}", payloadId, logString, retryCount));
                string downloadLink = GetPayloadDownloadLink(payloadId, useInternalResolver);
                if (string.IsNullOrEmpty(downloadLink))
                    continue;

                return downloadLink;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds {url}/Payload?PayloadId={guid} from the client's url for the chosen key, then
        /// reads PayloadPath from the JSON reply. Any exception, an empty reply or an empty path
        /// all yield empty.
        /// </summary>
        private string GetPayloadDownloadLink(Guid payloadId, bool useInternalResolver)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    foreach (KeyValuePair<string, string> item in GetHeaders())
                        webClient.Headers.Add(item.Key, item.Value);

                    string url = _buddiClient.GetUrl(useInternalResolver ? PayloadUrlKeyInternal : PayloadUrlKey);
                    var uri = new Uri($@"{url}/Payload?PayloadId={payloadId}");
                    // This setting applies only to the service point for this uri.
                    if (_expect100Continue != null)
                        ServicePointManager.FindServicePoint(uri).Expect100Continue = (bool)_expect100Continue;

                    string responseString = webClient.DownloadString(uri);
                    SetupModel.Engine.Log(LogLevel.Standard, "Payload response string = " + responseString);
                    if (string.IsNullOrEmpty(responseString))
                        return string.Empty;

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<PayloadResponse>(responseString);
                    if (!string.IsNullOrEmpty(response.PayloadPath))
                        return response.PayloadPath;

                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Standard,
                    string.Format ("Failed to resolve external payload for {0} with error {1}", payloadId, ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns empty when there is no connection. Returns null when the id is empty, cannot be
        /// expanded, or all four attempts fail. An id wrapped in square brackets is treated as a
        /// variable reference and expanded first.
        /// </summary>
        internal string GetPreRequisiteUrl(string preReqId, string packageId)
        {
            Initialize();
            lock (this)
            {
                if (!WixInstallBA.RunningSilent)
                    WaitForProxyAuthentication();
                if (!IsInternet)
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "No Internet Connection, cannot resolve url for PackageId " + packageId + ", PreReqId " + preReqId);
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(preReqId))
                    return null;

                if (preReqId.StartsWith("[") && preReqId.EndsWith("]"))
                {
                    SetupModel.Engine.Log(LogLevel.Standard, "PreRequiste Id is a runtime property. Expanding it PackageId " + packageId + ", PreReqId " + preReqId);
                    preReqId = SetupModel.ExpandStringVariables(preReqId);
                    if (string.IsNullOrEmpty(preReqId))
                    {
                        SetupModel.Engine.Log(LogLevel.Error, "PreRequiste Id value cannot be expanded, value is missing. Expanding it PackageId " + packageId);
                        return null;
                    }

                    SetupModel.Engine.Log(LogLevel.Standard, "PreRequiste Id is a runtime property. Expanding value is PackageId " + packageId + ", PreReqId " + preReqId);
                }

                SetupModel.Engine.Log(LogLevel.Standard, "Connecting to pre-requisite service for PreRequisiteID = " + preReqId + ", PackageId = " + packageId);
                XmlDocument document = new XmlDocument();
                // The request sent is <PrerequisiteMappings><Components><Component
                // id="..."/></Components></PrerequisiteMappings>, with the expanded id.
                document.LoadXml("<PrerequisiteMappings><Components/></PrerequisiteMappings>");
                XmlElement component = document.CreateElement("Component");
                component.SetAttribute("id", preReqId);
                document.DocumentElement.FirstChild.AppendChild(component);
                PrerequisiteServiceClient prerequisiteServiceClient = new PrerequisiteServiceClient();
                try
                {
                    if (_networkCredentials != null)
                        WebRequest.DefaultWebProxy.Credentials = _networkCredentials;

                    if (_expect100Continue != null)
                        ServicePointManager.Expect100Continue = (bool)_expect100Continue;

                    // Four attempts in all. Each retry takes a new client, since the one before
                    // is closed or faulted.
                    for (int retryCount = 0; retryCount <= MaxConnectRetry; retryCount++)
                    {
                        if (retryCount != 0)
                        {
                            SetupModel.Engine.Log(LogLevel.Error, string.Format("Failed to resolve download URL for PreRequisiteID = {0}, PackageId = {1}, RetryCount {2}, Waiting", preReqId, packageId, retryCount));
                            Thread.Sleep(s_retryDelay);
                            prerequisiteServiceClient.Abort();
                            prerequisiteServiceClient = new PrerequisiteServiceClient();
                        }
                        try
                        {
                            SetupModel.Engine.Log(LogLevel.Error, string.Format("Resolve download URL for PreRequisiteID = {0}, PackageId = {1}. RetryCount {2}", preReqId, packageId, retryCount));
                            XmlElement xmlElement = prerequisiteServiceClient.GetPrerequisiteMappings(document.DocumentElement);
                            // The client is closed before parsing, so a url-less reply leads to a
                            // fresh client on the next pass.
                            prerequisiteServiceClient.Close();
                            string url = ParseUrlFromPreReqReponse(xmlElement);
                            if (!string.IsNullOrEmpty(url))
                                return url;
                        }
                        catch(Exception e)
                        {
                            SetupModel.Engine.Log(LogLevel.Error, string.Format("Failed to resolve download URL for PreRequisiteID = {0}, PackageId = {1}. Error {2}", preReqId, packageId, e));
                        }
                    }
                    return null;
                }
                finally
                {
                    // A faulted client throws on Dispose, so the client is aborted, as the
                    // prerequisite service's lookup does; after Close this does nothing.
                    prerequisiteServiceClient.Abort();
                }
            }
        }

        /// <summary>
        /// Takes the DownloadURL of the first File element. When there is no File element, the null
        /// cast throws, the exception is logged, and the result is null. A missing attribute gives
        /// empty.
        /// </summary>
        private string ParseUrlFromPreReqReponse(XmlElement response)
        {
            if (response == null)
                return null;
            try
            {
                return (response.GetElementsByTagName("File")[0] as XmlElement).GetAttribute("DownloadURL");
            }
            catch (Exception ex)
            {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("Cannot parse URL from response {0}. Error {1}", response, ex));
            }
            return null;
        }

        internal NetworkCredential OriginalCredentials { get; private set; }

        private NetworkCredential Credentials(NetworkCredential networkCredentials)
        {
            OriginalCredentials = networkCredentials;
            if (networkCredentials == null)
                return null;

            string userName = string.Empty;
            string domain = string.Empty;
            string prefix = string.Empty;
            bool readingDomain = true;
            foreach (char ch in networkCredentials.UserName.ToArray())
            {
                if (ch == '\\')
                {
                    domain = prefix;
                    readingDomain = false;
                }
                else if (readingDomain)
                {
                    prefix += ch.ToString();
                }
                else
                {
                    userName += ch.ToString();
                }
            }

            if (string.IsNullOrEmpty(userName))
                userName = networkCredentials.UserName;

            return string.IsNullOrEmpty(domain)
                 ? new NetworkCredential(userName, networkCredentials.Password)
                 : new NetworkCredential(userName, networkCredentials.Password, domain);
        }
    }
}
