using System;

namespace WixInstallBA.LayoutUtil
{
    /// <summary>
    /// Utility class that provides methods to convert between strings to various value type used in code
    /// - Convert for app specific value types
    /// - Wrapper for native C# String to data types converting methods like Boolean.Parse()
    /// </summary>
    public static class StrValueInterpreter
    {
        private const string Yes = "yes";
        private const string No = "no";

        /// <summary>
        /// <para>Interprets the input string, gives back a boolean</para>
        /// <para>Yes (not case sensitive): Returns TRUE</para>
        /// <para>No (not case sensitive) or anything else: Returns FALSE</para>
        /// </summary>
        /// <param name="value">String read from the param.cfg file</param>
        /// <returns>bool value of the input param</returns>
        public static bool YesNoToBool(this string value)
        {
            // StartsWith, not Equals: any value beginning with "yes" in any case, such as "Yes" or
            // "yesterday", gives true, and "y" gives false. A null value throws instead of
            // returning false.
            return value.StartsWith(Yes, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Convert a "xxx.xx.xxxx.x" version string to a System.Version class. StrValueInterpreter.StringToVersion
        /// </summary>
        /// <param name="versionStr">string containing the "xxx.xx.xxxx.x" version string</param>
        /// <param name="defaultReturn">value to return if failed to convert to version type</param>
        /// <returns>converted Version type, defaultReturn if failed to convert</returns>
        public static Version StringToVersion(string versionStr, Version defaultReturn)
        {
            // Null and "" skip parsing and return defaultReturn, which may itself be null.
            if (string.IsNullOrEmpty(versionStr))
            {
                return defaultReturn;
            }

            try
            {
                // The Version constructor throws for text such as "1" or "1.x". The catch below
                // turns any such failure into defaultReturn, so callers get a value and no
                // exception for bad input.
                Version res = new Version(versionStr);
                if (res != null)
                {
                    return res;
                }
            }
            catch
            {
                // Failed to convert; pass
            }

            return defaultReturn;
        }

        public static string BoolToYesNo(bool value)
        {
            // Gives the same lower-case tokens that YesNoToBool accepts, so the round trip of a
            // bool keeps its value.
            return value ? Yes : No;
        }

        public static WixToolset.BootstrapperApplicationApi.Display StrToDisplay(string value)
        {
            // Lower-casing and trimming first lets " Full " and "FULL" match "full". A null value
            // throws here, and anything unmatched maps to Display.Unknown rather than failing.
            value = value.ToLowerInvariant().Trim();

            switch (value)
            {
                case "full":
                    return WixToolset.BootstrapperApplicationApi.Display.Full;

                case "embedded":
                    return WixToolset.BootstrapperApplicationApi.Display.Embedded;

                case "none":
                    return WixToolset.BootstrapperApplicationApi.Display.None;

                case "passive":
                    return WixToolset.BootstrapperApplicationApi.Display.Passive;

                default:
                    return WixToolset.BootstrapperApplicationApi.Display.Unknown;
            }
        }

        public static string DisplayToStr(WixToolset.BootstrapperApplicationApi.Display value)
        {
            switch (value)
            {
                case WixToolset.BootstrapperApplicationApi.Display.Embedded:
                    return "embedded";

                case WixToolset.BootstrapperApplicationApi.Display.Full:
                    return "full";

                case WixToolset.BootstrapperApplicationApi.Display.None:
                    return "none";

                case WixToolset.BootstrapperApplicationApi.Display.Passive:
                    return "passive";

                default:
                    return "unknown";
            }
        }

        public static WixToolset.BootstrapperApplicationApi.LaunchAction StrToAction(string action)
        {
            // Matching is case-insensitive and ignores surrounding spaces, so "UpdateReplace" and
            // " updatereplace " both map to UpdateReplace. Null throws, and unmatched text gives
            // LaunchAction.Unknown.
            switch (action.ToLowerInvariant().Trim())
            {
                case "install":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Install;

                case "layout":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Layout;

                case "modify":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Modify;

                case "repair":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Repair;

                case "uninstall":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Uninstall;
                case "updatereplace":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.UpdateReplace;
                case "updatereplaceembedded":
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.UpdateReplaceEmbedded;
                default:
                    return WixToolset.BootstrapperApplicationApi.LaunchAction.Unknown;
            }
        }

        public static string ActionToStr(WixToolset.BootstrapperApplicationApi.LaunchAction action)
        {
            // Output is Pascal case, unlike DisplayToStr and BoolToYesNo, which return lower case.
            // StrToAction accepts these strings back because it lower-cases its input. Any value
            // not listed, such as an action added later, falls to "Unknown".
            switch (action)
            {
                case WixToolset.BootstrapperApplicationApi.LaunchAction.Install:
                    return "Install";

                case WixToolset.BootstrapperApplicationApi.LaunchAction.Layout:
                    return "Layout";

                case WixToolset.BootstrapperApplicationApi.LaunchAction.Modify:
                    return "Modify";

                case WixToolset.BootstrapperApplicationApi.LaunchAction.Repair:
                    return "Repair";

                case WixToolset.BootstrapperApplicationApi.LaunchAction.Uninstall:
                    return "Uninstall";

                case WixToolset.BootstrapperApplicationApi.LaunchAction.Unknown:
                    return "Unknown";
                case WixToolset.BootstrapperApplicationApi.LaunchAction.UpdateReplace:
                    return "UpdateReplace";
                case WixToolset.BootstrapperApplicationApi.LaunchAction.UpdateReplaceEmbedded:
                    return "UpdateReplaceEmbedded";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Replace the literally escaped strings "\\n" and "\\r" with real control-character escapes "\n" and "\r". Preserving the desire to use escapes in strings and be able to load them from XmlDocuments.
        /// </summary>
        /// <param name="originalString"></param>
        /// <returns></returns>
        public static string TrimDuplicateEscapeCharacters(string originalString)
        {
            // "\\n" is replaced before "\\r", so a literal "\\r\\n" becomes "\r\n". The order
            // makes no difference here because neither replacement creates the other's pattern. A
            // null input throws.
            return originalString.Replace("\\n", "\n").Replace("\\r", "\r");
        }
    }
}
