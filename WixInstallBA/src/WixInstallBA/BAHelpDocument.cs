/*
 * Locates the installer's help document, a .chm file or a .zip of HTML pages extracted with the
 * bundle, and opens it. DocumentPath and DocumentFinalPath each compute their path once and cache
 * it in a static field, and GetDocumentType picks the kind from the file extension. Initialize
 * must run before a zip help page is launched, because it unpacks the archive into the folder that
 * LaunchHelp looks in. LaunchHelp shows a CHM topic through hh.exe or WinForms Help, or opens an
 * HTML page in a browser, and blocks until it closes when there is no setup view.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WixInstallBA
{
    public class BAHelpDocument
    {
        /// <summary>
        /// For both path caches, null means not yet computed and an empty string means no usable
        /// document, so a failed lookup is remembered too.
        /// </summary>
        private static string _helpDocumentPath = null;
        private static string _documentFinalPath = null;
        /// <summary>
        /// Null until Initialize first runs; afterwards holds its cached result.
        /// </summary>
        private static bool? _isInitialized = null;
        private static SetupModel SetupModel => WixInstallBA.SetupModel;

        private static string DocumentPath()
        {
            if (_helpDocumentPath == null)
            {
                _helpDocumentPath = SetupModel.SafeStringVariable("BundleHelpDocument");

                if (!string.IsNullOrEmpty(_helpDocumentPath))
                {
                    // The variable is relative to the extraction folder: "Help.zip" with folder
                    // "C:\T" gives "C:\T\Help.zip".
                    _helpDocumentPath = System.IO.Path.Combine(SetupModel.SafeStringVariable("WixExtractedTempFolder"), _helpDocumentPath);

                    if (!System.IO.File.Exists(_helpDocumentPath))
                    {
                        // A missing file is treated the same as having no help document.
                        _helpDocumentPath = string.Empty;
                    }
                }
            }

            return _helpDocumentPath;
        }

        /// <summary>
        /// Gives the location to open: the CHM file itself, or for a zip a folder named after the
        /// archive inside the extraction folder, so "C:\T\Help.zip" gives "C:\T\Help". For any
        /// other extension the field stays null, so this returns null and recomputes on every call.
        /// </summary>
        private static string DocumentFinalPath()
        {
            if (_documentFinalPath == null)
            {
                if (!IsHelpDocument())
                {
                    _documentFinalPath = string.Empty;
                    return _documentFinalPath;
                }
                
                if (GetDocumentType() == HelpDocumentType.Chm)
                {
                    _documentFinalPath = DocumentPath();
                    return _documentFinalPath;
                }

                if (GetDocumentType() == HelpDocumentType.Zip)
                {
                    _documentFinalPath = SetupModel.SafeStringVariable("WixExtractedTempFolder");
                    // A folder that does not exist leaves an empty result, which Initialize
                    // reports as failure.
                    if(!string.IsNullOrEmpty(_documentFinalPath) && !Directory.Exists(_documentFinalPath))
                    {
                        _documentFinalPath = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(_documentFinalPath))
                    {
                        _documentFinalPath = System.IO.Path.Combine(_documentFinalPath, Path.GetFileNameWithoutExtension(DocumentPath()));
                    }
                }
            }

            return _documentFinalPath;
        }

        public static bool IsHelpDocument()
        {
            if (string.IsNullOrEmpty(DocumentPath()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when there is nothing to prepare (no document, or a CHM or other type),
        /// otherwise the result of unzipping; the first outcome is cached, so a failed unzip is not
        /// retried.
        /// </summary>
        public static bool Initialize()
        {
            if (!_isInitialized.HasValue)
            {
                if (!IsHelpDocument())
                {
                    _isInitialized = true;
                    return _isInitialized.Value;
                }
                
                if (GetDocumentType() == HelpDocumentType.Zip)
                {
                    string dstFolder = DocumentFinalPath();
                    if (string.IsNullOrEmpty(dstFolder))
                    {
                        _isInitialized = false;
                        return _isInitialized.Value;
                    }

                    ZipFile zipFile = new ZipFile(DocumentPath());
                    _isInitialized = zipFile.UnzipFiles(dstFolder);
                    return _isInitialized.Value;
                }
                else
                {
                    _isInitialized = true;
                    return _isInitialized.Value;
                }
            }

            return _isInitialized.Value;
        }

        private static HelpDocumentType GetDocumentType()
        {
            if (!IsHelpDocument())
            {
                return HelpDocumentType.None;
            }
            
            // Case-insensitive, so "HELP.ZIP" also counts as a zip.
            if (DocumentPath().EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                return HelpDocumentType.Zip;
            }

            if (DocumentPath().EndsWith(".chm", StringComparison.InvariantCultureIgnoreCase))
            {
                return HelpDocumentType.Chm;
            }

            return HelpDocumentType.None;
        }

        /// <summary>
        /// Reads the command registered for http links, falling back to a per-user key; any
        /// exception, including one from a missing value, yields an empty string.
        /// </summary>
        static string GetDefaultBrowser()
        {
            string browser = string.Empty;
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

                if (key == null)
                {
                    key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http", false);
                }

                if (key != null)
                {
                    // Quotes are stripped and the text lowercased, so "C:\B\b.exe" -url "%1" in
                    // quotes becomes c:\b\b.exe -url %1, which the next step cuts after ".exe" to
                    // c:\b\b.exe.
                    browser = (key.GetValue(null) as string).ToLower().Replace("\"", "");
                    if (!browser.EndsWith("exe"))
                    {
                        //get rid of everything after the ".exe"
                        browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                key?.Close();
            }

            return browser;
        }

        private static string StringInQuotes(string inStr)
        {
            // Quotes already at either end are removed first, so an already quoted path does not
            // end up double-quoted.
            inStr = inStr.Trim(new char[] { '\"' });
            return "\"" + inStr + "\"";
        }

        public static void Launch()
        {
            if (!IsHelpDocument())
            {
                return;
            }

            string childHtml = SetupModel.SafeStringVariable("BundleHelpDocumentChildHtml");
            LaunchHelp(childHtml);
        }

        public static void LaunchReadMeConfigPageChild()
        {
            // LaunchHelp checks for a help document itself, so no check is needed here.
            string childHtml = SetupModel.SafeStringVariable("BundleHelpConfigurationWhatsNewChildHtml");
            LaunchHelp(childHtml);
        }

        public static void LaunchPackageCacheHelpPageChild()
        {
            string childHtml = SetupModel.SafeStringVariable("PackageCacheHtmlHelpPageGuid");
            LaunchHelp(childHtml);
        }

        public static void LaunchHelp(string childHtml)
        {
            if (!IsHelpDocument())
            {
                return;
            }

            if (GetDocumentType() == HelpDocumentType.Chm)
            {
                if (null == SetupModel.SetupView)
                {
                    // hh.exe takes "file.chm::topic" to open a given topic; without a setup view
                    // this blocks until the help window is closed.
                    Process helpProcess = Process.Start("hh.exe", DocumentFinalPath() + (string.IsNullOrEmpty(childHtml) ? string.Empty : "::" + childHtml));
                    helpProcess.WaitForExit();
                }
                else
                {
                    if (string.IsNullOrEmpty(childHtml))
                    {
                        // With a setup view, WinForms Help is used with no parent control and does
                        // not block.
                        Help.ShowHelp(null, DocumentFinalPath());
                    }
                    else
                    {
                        Help.ShowHelp(null, DocumentFinalPath(), childHtml);
                    }
                }

                return;
            }

            if (GetDocumentType() == HelpDocumentType.Zip)
            {
                if (string.IsNullOrEmpty(childHtml))
                {
                    // A zip page request without a name opens index.html.
                    childHtml = "index.html";
                }

                string filePath = System.IO.Path.Combine(DocumentFinalPath(), childHtml);
                // The extraction folder is filled by Initialize; if the page is not there, nothing
                // is opened.
                if (!System.IO.File.Exists(filePath))
                {
                    return;
                }

                try
                {
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    if (null == SetupModel.SetupView)
                    {
                        // Without a setup view the default browser is started with the page as its
                        // argument so the process can be waited on; if no browser executable is
                        // found, the page itself is started.
                        string browserPath = GetDefaultBrowser();
                        if (!string.IsNullOrEmpty(browserPath) && System.IO.File.Exists(browserPath))
                        {
                            startInfo.FileName = StringInQuotes(browserPath);
                            startInfo.Arguments = StringInQuotes(filePath);
                        }
                        else
                        {
                            startInfo.FileName = StringInQuotes(filePath);
                        }
                    }
                    else
                    {
                        startInfo.FileName = StringInQuotes(filePath);
                    }

                    process.StartInfo = startInfo;
                    process.Start();
                    if (null == SetupModel.SetupView)
                    {
                        // The two-second pause comes before waiting for exit; any exception while
                        // starting or waiting is swallowed.
                        Thread.Sleep(TimeSpan.FromSeconds(2));
                        process.WaitForExit();
                    }
                    process.Close();
                }
                catch
                {

                }
            }
        }
    }
}
