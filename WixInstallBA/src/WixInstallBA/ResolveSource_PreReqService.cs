/*
 * Resolves download URLs for prerequisite packages before the bootstrapper engine fetches them.
 * Callers register package ids with Add, grouped under a prerequisite id.
 * ConnectAndUpdateDownloadSource, or TryConnectingBentleyServer with proxy credentials, then sends
 * every registered prerequisite id to the prerequisite service as XML. ParseDownloadSources hands
 * each returned DownloadURL to the engine through SetDownloadSource. When the BeQaPreReq variable
 * is set, local *.preq.qa.xml files are parsed afterwards through the same path. A
 * ProtocolException from the service marks the object as waiting for proxy authentication and
 * raises the delegate so a caller can gather credentials and retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WixToolset.BootstrapperApplicationApi;
using System.ServiceModel;
using System.Xml;
using System.Net;
using System.IO;

namespace WixInstallBA
    {
    /// <summary>
    /// Signature of the callback raised when the service call fails with a ProtocolException; the
    /// sender is the resolver and the arguments are EventArgs.Empty.
    /// </summary>
    public delegate void ResolveSourceFailedNeedProxyAuthentication(object sender, EventArgs e);
    /// <summary>
    /// Resolves the download sources of prerequisite packages by calling the prerequisite service.
    /// </summary>
     public class ResolveSource_PreReqService
        {
        /// <summary>
        /// Keyed by prerequisite id; the value holds the package ids joined by ';' in the order Add
        /// received them, and ParseDownloadSources splits it back apart.
        /// </summary>
        private Dictionary<string, string> _packagesToDownload = new Dictionary<string, string>();   // package and semicolon separated ids
        // Keep track of the url we have resolved for this package since we may need
        // To resolved multiple package now, one by one.
        private List<string> _packageForWhichUrlIsResolved = new List<string>();
        /// <summary>
        /// Set to true only after a service reply has been parsed; once true,
        /// ConnectAndUpdateDownloadSource returns without calling the service again, and nothing in
        /// this class resets it.
        /// </summary>
        private bool _isResolvedSources;
        /// <summary>
        /// Every log call and variable lookup in this class goes through this static model's
        /// engine.
        /// </summary>
        private static SetupModel SetupModel => WixInstallBA.SetupModel;
                /// <summary>
        /// while we are in a proxy server based environment, we need to ask user first if we need to
        /// authenticate the proxy.
        /// </summary>
        public ResolveSourceFailedNeedProxyAuthentication OnResolveSourceFailedNeedProxyAuthentication;

        public bool IsDownloadSourcesResolved { get { return _isResolvedSources; } }

        /// <summary>
        /// Set when the proxy asked for credentials; the packages wait for the Proxy page's
        /// answer until its Retry clears it.
        /// </summary>
        public bool IsWaitingForProxyAuthentication { get; set; }

        /// <summary>
        /// A second Add with the same prgId appends rather than replaces. Add("X","A") then
        /// Add("X","B") stores "A;B", and both A and B later receive the URL returned for X. Adding
        /// the same packageId twice stores it twice.
        /// </summary>
        public void Add(string prgId, string packageId)
            {
            if(_packagesToDownload.ContainsKey(prgId))
                {
                _packagesToDownload[prgId] = _packagesToDownload[prgId] + ";" + packageId;  // we need ordering so we are overwriting things.
                }
            else
                {
                _packagesToDownload.Add(prgId, packageId);
                }
            }

        /// <summary>
        /// Compares the lower-cased id because ParseDownloadSources stores ids lower-cased, so
        /// "PkgA" and "pkga" both match.
        /// </summary>
        public bool IsUrlResolvedForThisPackage(string packageId)
            {
            if(_packageForWhichUrlIsResolved.Contains(packageId.ToLower()))
                return true;

            return false;
            }

        /// <summary>
        /// Returns true once the service reply has been parsed. A failing service call is not
        /// caught here: it propagates to the caller and leaves _isResolvedSources unchanged. When
        /// credentials are given, they are installed on the process-wide default web proxy before
        /// the call.
        /// </summary>
        public bool TryConnectingBentleyServer(NetworkCredential networkCredentials = null)
            {
            SetupModel.Engine.Log(LogLevel.Verbose, "ConnectAndUpdateDownloadSource: Connecting to BentleyServer for download paths");

            XmlDocument xmlDocQuery = new XmlDocument();
            // The query has the shape PrerequisiteMappings/Components/Component(id); FirstChild
            // below is the Components element that receives one Component per id.
            xmlDocQuery.LoadXml("<PrerequisiteMappings>" +
                               "<Components/>" +
                               "</PrerequisiteMappings>");

            // Add the packages that are not installed to the xml
            foreach (string prgId in _packagesToDownload.Keys)
                {
                // Empty prerequisite ids are left out of the query, so packages added under an
                // empty id never get a URL from the service.
                if (!string.IsNullOrEmpty(prgId))
                    {
                    XmlElement component = xmlDocQuery.CreateElement("Component");
                    component.SetAttribute("id", prgId);
                    xmlDocQuery.DocumentElement.FirstChild.AppendChild(component);
                    }
                }

            PrerequisiteServiceClient client = new PrerequisiteServiceClient();

            // Setup the proxy credentials - the user name may hold a domain
            if (networkCredentials != null)
                {
                string userName = string.Empty;
                string domain = string.Empty;
                string firstPart = string.Empty;
                bool beforeSeparator = true;
                bool finishedUserName = false;
                // Split the user name into the true username and domain
                foreach (char chr in networkCredentials.UserName.ToArray())
                    {
                    if ((chr == '@'))
                        {
                        userName = firstPart;
                        beforeSeparator = false;
                        finishedUserName = true;
                        }
                    else if (chr == '\\')
                        {
                        domain = firstPart;
                        beforeSeparator = false;
                        finishedUserName = false;
                        }
                    else
                        {
                        if (beforeSeparator)
                            {
                            firstPart = firstPart + chr;
                            }
                        else if (finishedUserName)
                            {
                            domain = domain + chr;
                            }
                        else
                            {
                            userName = userName + chr;
                            }
                        }
                    }
                // A name with no separator, such as "alice", leaves userName empty, so the whole
                // name is used as the user and no domain is set.
                if (string.IsNullOrEmpty(userName))
                    {
                    userName = networkCredentials.UserName;
                    }
                if (string.IsNullOrEmpty(domain))
                    {
                    SetupModel.Engine.Log(LogLevel.Verbose, string.Format("Using proxy authentication: {0}", userName));
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(userName, networkCredentials.Password);
                    }
                else
                    {
                    SetupModel.Engine.Log(LogLevel.Verbose, string.Format("Using proxy authentication: {0}@{1}", userName, domain));
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(userName, networkCredentials.Password, domain);
                    }
                }
            try
                {
                XmlElement returnElem = client.GetPrerequisiteMappings(xmlDocQuery.DocumentElement);
                client.Close();

                // parse it to its objects
                ParseDownloadSources(networkCredentials, returnElem);
                // Also look for local QA prerequisite files
                if (!string.IsNullOrEmpty(SetupModel.SafeStringVariable("BeQaPreReq")))
                    {
                    // Both the extracted temp folder and the original bundle folder are searched;
                    // either may contribute nothing, because FindPreReqQAFiles returns an empty
                    // list for a missing folder.
                    List<String> preReqQaFiles = FindPreReqQAFiles(SetupModel.SafeStringVariable("WixExtractedTempFolder")).ToList();
                    preReqQaFiles.AddRange(FindPreReqQAFiles(SetupModel.SafeStringVariable("WixBundleOriginalSourceFolder")).ToList());
                    foreach (string fileName in preReqQaFiles)
                        {
                        try
                            {
                            SetupModel.Engine.Log(LogLevel.Verbose, string.Format("TryConnectingBentleyServer: Loading PreReq Man file: {0}", fileName));

                            XmlDocument preReqQaDoc = new XmlDocument();
                            preReqQaDoc.Load(fileName);

                            // parse it to its objects
                            ParseDownloadSources(networkCredentials, preReqQaDoc.DocumentElement);
                            }
                        catch (Exception exc)
                            {
                            // A broken QA file is logged and skipped, so the remaining files and
                            // the already parsed service reply still count.
                            SetupModel.Engine.Log(LogLevel.Error, string.Format("TryConnectingBentleyServer: Failed to parse pre-requisie file {0} with error {1}", fileName, exc.ToString()));
                            }

                        }
                    }
                // Reached only when the service call and its parse succeeded; failures in QA files
                // do not prevent it.
                _isResolvedSources = true;
                }
            finally
                {
                // A call that throws skips Close, so the channel is released here; after Close
                // this does nothing.
                client.Abort();
                }

            return _isResolvedSources;
          }

        /// <summary>
        /// Only files directly in searchDir match the pattern; subfolders are not searched. An
        /// empty or missing folder, or a search error, yields an empty list rather than an
        /// exception.
        /// </summary>
        private IEnumerable<string> FindPreReqQAFiles(string searchDir)
            {
            List<string> preReqQaFiles = new List<string>();
            if (string.IsNullOrEmpty(searchDir))
            {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("FindPreReqQAFiles: SearchDir parameter is null", searchDir));
                return preReqQaFiles;
            }

            if (!Directory.Exists(searchDir))
            {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("FindPreReqQAFiles: Cannot find directory to search {0}", searchDir));
                return preReqQaFiles;
            }

            try
                {
                var pattern = "*.preq.qa.xml";

                string[] preReqFiles = Directory.GetFiles(searchDir, pattern);
                if (preReqFiles != null)
                    {
                    return preReqFiles;
                    }
                }
            catch (Exception exc)
                {
                SetupModel.Engine.Log(LogLevel.Error, string.Format("FindPreReqQAFiles: Failed to find files in {0} with error {1}", searchDir, exc.ToString()));
                }

            return preReqQaFiles;
            }

        /// <summary>
        /// Component elements are matched at any depth under returnElem by their id against the
        /// registered prerequisite ids, and unknown ids are ignored. Only the first File element's
        /// DownloadURL is used, and it is applied to every package id grouped under that
        /// prerequisite.
        /// </summary>
        private void ParseDownloadSources(NetworkCredential networkCredentials, XmlElement returnElem)
            {
            string packageIds;
            foreach (var elem in returnElem.GetElementsByTagName("Component"))
                {
                XmlElement component = elem as XmlElement;
                if (component != null && _packagesToDownload.TryGetValue(component.GetAttribute("id"), out packageIds))
                    {
                    XmlNodeList fileNodes = component.GetElementsByTagName("File");
                    XmlElement fileNode = fileNodes.Count > 0 ? fileNodes[0] as XmlElement : null; 

                    if (fileNode == null)
                        {
                        SetupModel.Engine.Log(LogLevel.Verbose, string.Format("Cannot Resolve Bentley Resource for: {0}", packageIds));
                        }
                    else
                        {
                        // Ids are trimmed and empty entries skipped, so "A; B;" sets sources for A
                        // and B only.
                        String[] packageIdArray = packageIds.Split(';');
                        foreach (string packageId in packageIdArray)
                            {
                            string pid = packageId.Trim();
                            if (!string.IsNullOrEmpty(pid))
                                {
                                string downloadUrl = fileNode.GetAttribute("DownloadURL");
                                SetupModel.Engine.Log(LogLevel.Verbose, string.Format("ConnectAndUpdateDownloadSource: {0}={1}", pid, fileNode.GetAttribute("DownloadURL")));
                                // The package id is passed as both the package and the payload id;
                                // without credentials, the user and password are empty strings.
                                SetupModel.Engine.SetDownloadSource(pid, pid, downloadUrl, (networkCredentials != null ? networkCredentials.UserName : string.Empty), (networkCredentials != null ? networkCredentials.Password : string.Empty));
                                // Stored lower-cased for IsUrlResolvedForThisPackage; a package
                                // resolved twice is listed twice, which Contains tolerates.
                                _packageForWhichUrlIsResolved.Add(pid.ToLower());
                                }
                            }
                        }
                    }

                }
            }

          /// <summary>
          /// Makes an attempt without proxy credentials. Returns true at once when sources are
          /// already resolved, and false on any failure. On a ProtocolException it also flags
          /// IsWaitingForProxyAuthentication and raises the proxy callback, so a later call with
          /// credentials can follow.
          /// </summary>
          internal bool ConnectAndUpdateDownloadSource()
            {
            if (_isResolvedSources)
                {
                return true;
                }

            try
                {
                _isResolvedSources = TryConnectingBentleyServer();
                }
            catch (ProtocolException protocolExc)
                {
                // This catch must stay before the general one, which would otherwise swallow the
                // ProtocolException and skip the proxy prompt.
                SetupModel.Engine.Log(LogLevel.Verbose, string.Format("TryConnectingBentleyServer: ProtocolException {0}", protocolExc.Message));
                // The proxy server may require authentication.
                IsWaitingForProxyAuthentication = true;
                OnConnectingFailedNeedProxyAuthentication();
                // _isResolvedSources is still false here, because the assignment in the try block
                // never completed.
                return _isResolvedSources;
                }
            catch (Exception exc)
                {
                SetupModel.Engine.Log(LogLevel.Verbose, string.Format("TryConnectingBentleyServer: NetworkException {0}", exc.GetType().ToString()));
                SetupModel.Engine.Log(LogLevel.Verbose, string.Format("TryConnectingBentleyServer: NetworkException {0}", exc.Message));

                // Other failures are only logged; no proxy prompt is raised, and the next call
                // tries the service again.
                return false;
                }

            return _isResolvedSources;
            }

        private void OnConnectingFailedNeedProxyAuthentication()
            {
            // The delegate field is public and may be unset; with no handler, the failure is only
            // logged and the waiting flag stays set.
            if (OnResolveSourceFailedNeedProxyAuthentication != null)
                {
                OnResolveSourceFailedNeedProxyAuthentication.Invoke(this, EventArgs.Empty);
                }
            }
          }
     }
