/*
 * Gathers static helpers that the bootstrapper application uses around the engine. They cover
 * version parsing that returns null instead of throwing, spreading a variable's presence across
 * case variants, converting icons to WPF images, GUID strings, and choosing a UI culture from the
 * user's UI language or from values under a registry key. They also find and deserialize the XML
 * layout settings file, trying the bundle source folder, then the current directory, then the
 * extraction temp folder, and can write the feature tree from those settings as indented text.
 * Most helpers log through the shared SetupModel's engine and signal failure by returning null.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml.Serialization;
using WixInstallBA.LayoutUtil;
using WixToolset.BootstrapperApplicationApi;
using WixToolset.Dtf.WindowsInstaller;

namespace WixInstallBA
{
    public static class Util
    {
        /// <summary>
        /// Re-reads the shared model on every access, so the helpers see whatever model is current
        /// when they are called rather than one captured earlier.
        /// </summary>
        private static SetupModel SetupModel => WixInstallBA.SetupModel;
        /// <summary>
        /// Unicode P/Invoke into the Windows Installer API; pcchValueBuf is in/out, holding the
        /// buffer size in characters on entry and the value length on return.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref uint pcchValueBuf);


        /// <summary>
        /// Gets the user-default UI language for the system. 
        /// </summary>
        /// <returns>System LANGID.</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern ushort GetUserDefaultUILanguage();

        /// <summary>
        /// Get Three Field Version 
        /// </summary>
        /// <param name="version"></param>
        /// <returns>new version</returns>
        public static Version GetThreeFieldVersion(Version version)
        {
            if (version == null)
                return null;

            // A two-field version has Build -1, which the constructor refuses; its build is 0.
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        /// <summary>
        /// Get Three Field Version From String
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns>new version</returns>
        public static Version GetThreeFieldVersion(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
                return null;

            // The Version constructor throws on bad input, and that is turned into null: "7" has
            // only one component and returns null, while "2.5" becomes 2.5.0.
            try
            {
                return GetThreeFieldVersion(new Version(versionStr));
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Get Two Field Version 
        /// </summary>
        /// <param name="version"></param>
        /// <returns>new version</returns>
        public static Version GetTwoFieldVersion(Version version)
        {
            if (version == null)
                return null;

            return new Version(version.Major, version.Minor);
        }

        /// <summary>
        /// Get Two Field Version From String
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns>new version</returns>
        public static Version GetTwoFieldVersion(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
                return null;

            // Parse failures such as "abc" or "1.x" are caught and turned into null, the same as
            // in the three-field overload.
            try
            {
                return GetTwoFieldVersion(new Version(versionStr));
            }
            catch
            {
                return null;
            }

        }

        public static Version GetVersionFromString(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
                return null;

            try
            {
                return new Version(versionStr);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Set Case Independent Variable value
        /// </summary>
        /// <param name="variableName"></param>
        public static void SetCaseIndependentVariable(string variableName)
        {
            if (string.IsNullOrEmpty(variableName))
                return;

            // Candidate spellings in order are as given, upper case, then lower case. When the
            // name is already all one case, two entries are the same string.
            string[] variables = new[] { variableName,
                              variableName.ToUpper(),
                              variableName.ToLower()
            };

            foreach (var item in variables)
            {
                SetupModel.Engine.Log(LogLevel.Standard, $"SetCaseIndependentVariable: Check for VaribaleName={variableName}");
                // The first spelling the engine already has wins, and the other spellings are then
                // set to the literal "1", not to the found variable's value: for "Foo", finding
                // "Foo" sets "FOO" and "foo" to "1".
                if (SetupModel.Engine.ContainsVariable(item))
                {
                    SetupModel.Engine.Log(LogLevel.Standard, $"SetCaseIndependentVariable: Found Variable VaribaleName={variableName}");

                    foreach (var subitem in variables)
                    {
                        // Comparing by string value skips every copy of the found spelling: for
                        // "FOO", the list is FOO, FOO, foo, and finding "FOO" sets only "foo".
                        if (subitem != item)
                        {
                            SetupModel.SetStringVariable(subitem, "1");
                            SetupModel.Engine.Log(LogLevel.Standard, $"SetCaseIndependentVariable: Set {subitem}=1");
                        }

                    }

                    // Stops after the first match; if no spelling exists, nothing is set.
                    break;
                }
            }

        }

        /// <summary>
        /// Get image
        /// </summary>
        /// <param name="systemIcon"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapImage GetSystemImage(Icon systemIcon)
        {
            try
            {
                var image = new System.Windows.Media.Imaging.BitmapImage();
                // The bitmap is disposed when the try block ends, after EndInit has already read
                // the PNG bytes from the stream.
                using var bmp = systemIcon.ToBitmap();

                using (var stream = new MemoryStream())
                {
                    // Saving leaves the stream position at its end, so it is rewound before the
                    // image reads from it.
                    bmp.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    image.BeginInit();
                    image.StreamSource = stream;
                    // OnLoad makes the image decode fully during EndInit, so it stays usable after
                    // the using block disposes the stream.
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.EndInit();
                    return image;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null icon, is logged here and ends in the null return
                // below.
                SetupModel.Engine.Log(LogLevel.Error, $"GetSystemImage (): Cannot load {systemIcon} image. Error {ex}");
            }

            return null;

        }

        /// <summary>
        /// Create custom GUID in a string
        /// </summary>
        /// <returns></returns>
        public static string NewWellFormedGuid()
        {
            // Upper-case GUID wrapped in braces, 38 characters in the form
            // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
            return "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
        }

        /// <summary>
        /// Generates a text file containing the properties of the feature ids in the setup tree
        /// </summary>
        public static void GenerateFeatureIdTreeToFile(string filePath = "")
        {
            var model = SetupModel;
            // Without loaded layout settings, nothing is written and no file is created.
            if (model.LayoutSettings == null)
                return;

            if (string.IsNullOrEmpty(filePath))
            {
                var fileName = Process.GetCurrentProcess().ProcessName + " Feature ID tree.txt";
                // The default target is "<process name> Feature ID tree.txt" inside the folder
                // named by WixExtractedTempFolder.
                filePath = Path.Combine(model.SafeStringVariable("WixExtractedTempFolder"), fileName);
            }

            // Create a file to write to.
            using (TextWriter file = new StreamWriter(filePath))
            {
                // StreamWriter replaces any existing file at that path. Each top-level feature is
                // passed as a last item, so every root line starts with \---.
                foreach (var feature in model.LayoutSettings.Features)
                {
                    PrintPretty(file, feature, string.Empty, true);
                }
            }
        }

        /// <summary>
        /// Print feature id tree to file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="feature"></param>
        /// <param name="indent"></param>
        /// <param name="last"></param>
        private static void PrintPretty(TextWriter file, FeatureNodeLayout feature, string indent, bool last)
        {

            // A feature whose Display does not convert to true is skipped together with its whole
            // subtree.
            if (!feature.Display.YesNoToBool())
            {
                return;
            }

            file.Write(indent);
            // The connector decides how children are indented: under a last item the column stays
            // blank, otherwise a vertical bar continues. For root A with children B and C, the
            // lines are \---A, then three spaces and |---B, then three spaces and \---C.
            if (last)
            {
                file.Write("\\---");
                indent += "   ";
            }
            else
            {
                file.Write("|---");
                indent += "|   ";
            }
            file.Write(feature.Id);
            // Features that are not optional get a trailing asterisk, and optional ones get
            // nothing after the id.
            file.WriteLine(feature.Optional.YesNoToBool() ? string.Empty : "*");

            var children = feature.Features;
            for (var i = 0; i < children.Count; i++)
            {
                // The final child by index is drawn as the last item.
                PrintPretty(file, children[i], indent, i == children.Count - 1);
            }
        }

        /// <summary>
        ///   Returns the System CultureInfo Setup language
        /// </summary>
        /// <returns></returns>
        internal static CultureInfo GetUserDefaultLanguage(IEngine engine)
        {
            // Returns a Windows LANGID such as 1033, which CultureInfo.GetCultureInfo(int) maps to
            // a culture like en-US.
            var langId = GetUserDefaultUILanguage();

            engine.Log(LogLevel.Standard, $"GetUserDefaultUILanguage (): Language Id {langId}");
            try
            {
                return CultureInfo.GetCultureInfo(langId);
            }
            catch (Exception ex)
            {
                engine.Log(LogLevel.Error, $"GetUserDefaultUILanguage (): Failed to get CultureInfo ({langId}). Error {ex}");
            }

            // If the LANGID has no matching culture, the OS installed UI culture is used instead,
            // so a failed lookup still yields a culture.
            return CultureInfo.InstalledUICulture;
        }

        /// <summary>
        /// The first is the engine variable that holds the registry subkey path; the second is the
        /// value name read from that subkey.
        /// </summary>
        private static readonly string s_beMultilingualRegistry = "BeMultilingualRegistryKey";
        private static readonly string s_beBundleCultureRegName = "BundleCulture";

        /// <summary>
        /// Returns null if the subkey variable is missing, the HKLM view or the key cannot be
        /// opened, BundleCulture is absent or empty, or the culture name is unknown.
        /// </summary>
        internal static CultureInfo GetInstalledLanguage(IEngine engine)
        {

            if (!engine.ContainsVariable(s_beMultilingualRegistry))
            {
                engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): Property with name {s_beMultilingualRegistry} is not found");
                return null;
            }

            var subkey =  engine.GetVariableString(s_beMultilingualRegistry);

            // Uses the 64-bit registry view unless BeWin64Bundle exists with a value other than
            // yes, compared case-insensitively.
            bool is64Bit = true;
            if (engine.ContainsVariable("BeWin64Bundle"))
            {
                is64Bit = engine.GetVariableString("BeWin64Bundle").ToLower() == "yes";
            }

            var hklm = is64Bit ?     RegistryKeyX.LocalMachine64: RegistryKeyX.LocalMachine32;

            if (hklm == null)
            {
                engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): Faile to open HKLM registry");
                return null;

            }

            using (var key = hklm.OpenSubKey(subkey, Regoptions.Read))
            {
                if (key == null)
                {
                    engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): Failed to open HKLM registry key {subkey}");
                    return null;
                }

                // BundleCulture must be a non-empty string; SelectedLanguage is only looked at
                // after that check passes.
                var bundleCulture = key.GetValue(s_beBundleCultureRegName) as string;

                if (string.IsNullOrEmpty(bundleCulture))
                {
                    engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): No value is found for HKLM registry key {subkey}\\{s_beBundleCultureRegName}");
                    return null;
                }


                try
                {


                    // SelectedLanguage is copied into the BeSelectedLanguage engine variable
                    // before the culture lookup, so it stays set even if that lookup fails.
                    var lang = key.GetValue("SelectedLanguage") as string;
                    if (!string.IsNullOrEmpty(lang))
                    {
                        engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): Found Selected Language = {lang}");
                        engine.SetVariableString("BeSelectedLanguage", lang, false);
                    }
                    else
                    {
                        engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): No selected language found");
                    }

                    engine.Log(LogLevel.Standard, $"GetInstalledLanguage (): Found BundleCulture Language = {bundleCulture}");

                    // A culture name the runtime does not know throws here; the exception is
                    // logged and the method returns null.
                    return CultureInfo.GetCultureInfo(bundleCulture);
                }
                catch (Exception ex)
                {
                    engine.Log(LogLevel.Error, $"GetInstalledLanguage (): Failed to get CultureInfo ({bundleCulture}). Error {ex}");
                }

                return null;
            }
        }

        public static string GetLayoutSettingsFilePath(IEngine engine)
        {
            var layoutSettingsFilePath = String.Empty;
            var bundleCode = engine.ContainsVariable("WixBundleProviderKey") ? engine.GetVariableString("WixBundleProviderKey") : String.Empty;
            var sourceProcessFolder = engine.ContainsVariable("WixBundleSourceProcessFolder") ? engine.GetVariableString("WixBundleSourceProcessFolder") : String.Empty;

            // The bundle-specific file is only tried when both the provider key and the source
            // process folder are known: key K with folder C:\src gives C:\src\K.lyt.
            if (!string.IsNullOrEmpty(bundleCode) && !string.IsNullOrEmpty(sourceProcessFolder))
            {
                bundleCode = bundleCode + ".lyt";
                layoutSettingsFilePath = Path.Combine(sourceProcessFolder, bundleCode);

                // If that file is missing, the first file in the current directory ending in .lyt,
                // in any case, is used instead; with several such files, the order from
                // Directory.GetFiles decides which one.
                if (!File.Exists(layoutSettingsFilePath) && Directory.Exists(Directory.GetCurrentDirectory()))
                {
                    var filePath = Directory.GetFiles(Directory.GetCurrentDirectory()).FirstOrDefault(f => f.EndsWith(".lyt", StringComparison.InvariantCultureIgnoreCase));

                    if (filePath != null)
                    {
                        layoutSettingsFilePath = filePath;
                    }
                }
            }

            // The last resort is Setup.lyt in the extraction temp folder. If that variable is
            // missing, the path is just Setup.lyt, relative to the current directory, and the
            // returned path may still not exist.
            if (!File.Exists(layoutSettingsFilePath))
            {
                layoutSettingsFilePath = Path.Combine(engine.ContainsVariable("WixExtractedTempFolder") ? engine.GetVariableString("WixExtractedTempFolder") : String.Empty, "Setup.lyt");
            }

            return layoutSettingsFilePath;
        }

        /// <summary>
        /// Tries to load the layout settings from the .lyt file in the bundle package source folder
        /// If it fails, it will fall back to the extract temp folder
        /// Sometimes, the Image sub directoy is not availble in the extract temp folder
        /// </summary>
        public static LayoutSettings LoadLayoutSettings(IEngine engine)
        {
            string layoutSettingsFilePath = GetLayoutSettingsFilePath(engine);

            // A missing file is not treated as an error, and the caller gets null without any log
            // entry.
            if (!File.Exists(layoutSettingsFilePath))
            {
                return null;
            }

            engine.Log(LogLevel.Standard, $"Using Layout File : {layoutSettingsFilePath}");

            try
            {
                using (StreamReader reader = new StreamReader(layoutSettingsFilePath))
                {
                    var serializer = new XmlSerializer(typeof(LayoutSettings));
                    // The XML root must deserialize to LayoutSettings; parse or IO errors are
                    // logged with only the exception message and give null.
                    return serializer.Deserialize(reader) as LayoutSettings;
                }
            }
            catch (Exception ex)
            {
                engine.Log(LogLevel.Error, "Failed to load layout settings: " + ex.Message);
                return null;
            }
        }

    }
}
