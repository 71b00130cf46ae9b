/*
 * Parses a bundle tag string of semicolon-separated entries into a dictionary keyed by upper-cased
 * names, then exposes typed views of the known keys. Each property looks up a fixed upper-case
 * name, converts the stored text, and falls back to 0, false, an empty string or null when the key
 * is absent or its value does not convert. For example "CF=Tools; sp = 2;Win64" yields CF→"Tools",
 * SP→"2" and WIN64→"TRUE", so Classification is "Tools", ServicePack is 2 and IsWin64 is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.InstallFramework.Common
{
    public class BundleTag
    {
        public IDictionary<string, string> Properties => _properties;

        private readonly string _tag;
        /// <summary>
        /// Keys are stored upper-cased with the invariant culture so that lookups with the
        /// upper-case constants below match whatever casing the tag used; values keep their own
        /// casing.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        //Property names used in bundle tag
        internal const string TagnameClassification = "CF";
        internal const string TagnameServicepack = "SP";
        internal const string TagnameLanguage = "LANGUAGE";
        internal const string TagnameLanguageV2 = "LCID";
        internal const string TagnameTypeLanguagePack = "LANGPACK";
        internal const string TagnameTypeLanguagePackV2 = "LP";
        internal const string TagnameWin64 = "WIN64";
        internal const string TagnameTypeAddon = "ADDON";
        internal const string TagnameTargetVersion = "TV";
        internal const string TagnameBentleyRegistrationV1 = "BENTLEYREGISTRATION";
        internal const string TagnameBentleyRegistrationV2 = "BE";
        internal const string TagnameBentleyProductidV1 = "PID";

        public BundleTag(string tag)
        {
            _tag = tag;
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            // A null or empty tag leaves the dictionary empty, so every property returns its
            // fallback value.
            if (string.IsNullOrEmpty(_tag)) return;
            foreach (var p in _tag.Split(';'))
            {
                // Only the text before the first '=' is the name, and only the text between the
                // first and second '=' is the value, so "A=b=c" stores "b".
                var prop = p.Split('=');
                if (prop.Count() == 0) continue;
                var name = prop[0].Trim();
                if (string.IsNullOrEmpty(name)) continue;
                if (prop.Count() > 1)//has value
                {
                    // Indexer assignment lets a later entry overwrite an earlier one with the same
                    // name, so "SP=1;sp=3" keeps "3".
                    _properties[name.ToUpperInvariant()] = prop[1].Trim();
                }
                else//bool, no value
                {
                    // A bare name is a flag and stores "TRUE", which IsWin64 reads as true because
                    // it starts with T.
                    _properties[name.ToUpperInvariant()] = "TRUE";
                }

            }
        }

        public string Classification => _properties.TryGetValue(TagnameClassification, out string val) ? val : string.Empty;
        /// <summary>
        /// Presence of either key is enough; its value is not examined.
        /// </summary>
        public bool IsBentleyBundle => _properties.ContainsKey(TagnameBentleyRegistrationV1) || _properties.ContainsKey(TagnameBentleyRegistrationV2);

        public uint Language
        {
            get
            {
                // LANGUAGE takes precedence over LCID. When LANGUAGE is present but is not a valid
                // unsigned number, the result is 0 and LCID is not consulted.
                if (_properties.TryGetValue(TagnameLanguage, out string lang))
                {
                    try
                    {
                        // Negative or non-numeric text such as "-1" or "en" throws and is turned
                        // into 0.
                        return Convert.ToUInt32(lang);
                    }
                    catch
                    {
                        return 0;
                    }
                }

                if (_properties.TryGetValue(TagnameLanguageV2, out lang))
                {
                    try
                    {
                        return Convert.ToUInt32(lang);
                    }
                    catch
                    {
                        return 0;
                    }
                }

                return 0;//no language set
            }
        }

        public int ServicePack
        {
            get
            {
                if (_properties.TryGetValue(TagnameServicepack, out string sp))
                {
                    // An empty value, as in "SP=", returns 0 without attempting a conversion.
                    if (string.IsNullOrEmpty(sp)) return 0;
                    try
                    {
                        return Convert.ToInt32(sp);
                    }
                    catch
                    {
                        return 0;
                    }
                }

                return 0;//not a service pack
            }
        }

        public bool IsWin64
        {
            get
            {
                if (_properties.TryGetValue(TagnameWin64, out string input))
                {
                    if (string.IsNullOrEmpty(input)) return false;
                    // Any value beginning with T or t counts as true, so "true" and "T" give true
                    // while "yes" or "1" give false.
                    return input.StartsWith("T", StringComparison.InvariantCultureIgnoreCase);
                }
                return false;
            }
        }

        public bool IsLangPack => _properties.ContainsKey(TagnameTypeLanguagePack) || _properties.ContainsKey(TagnameTypeLanguagePackV2);

        public bool IsAddOn => _properties.ContainsKey(TagnameTypeAddon);

        public Version TargetVersion
        {
            get
            {
                if (_properties.TryGetValue(TagnameTargetVersion, out string version))
                {
                    try
                    {
                        // System.Version needs at least a major and a minor part, so "10" or "abc"
                        // throw and the property returns null.
                        return new Version(version);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        public ulong ProductId
        {
            get
            {
                if (_properties.TryGetValue(TagnameBentleyProductidV1, out string pid))
                {
                    try
                    {
                        return Convert.ToUInt64(pid);
                    }
                    catch
                    {
                        return 0;
                    }
                }

                return 0;//no product id set
            }
        }
    }
}
