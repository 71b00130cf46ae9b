/*
 * Saves and restores feature selections and layout property values as a JSON file holding
 * "features" and "properties" arrays, steered by engine variables. Setup must run first, because
 * every member reads the stored engine or setup model. Import takes the explicit import path, or
 * else the per-bundle cache file, and writes the selections into the setup model's layout. Export
 * takes the explicit directory, or else the cache file. It builds the feature list either from the
 * layout tree or from the shared export dictionary, which the UI fills through SetFeatureState or
 * PopulateExportDictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using WixInstallBA.ExecuteActions;
using WixInstallBA.InstallStates;
using WixInstallBA.Models.FeatureModels;
using WixInstallBA.Properties;
using WixToolset.BootstrapperApplicationApi;
using static WixInstallBA.CLI.CommandLine;

namespace WixInstallBA.CLI
{
    public static class CliConfigFile
    {
        private static IEngine s_engine;
        private static SetupModel s_setupModel;
        /// <summary>
        /// Maps a feature Id to its state, collected before export. Entries are overwritten but
        /// never removed, so it holds the last state recorded for each Id seen.
        /// </summary>
        private static readonly Dictionary<string, FeatureTreeNodeState> s_exportDictionary = new Dictionary<string, FeatureTreeNodeState>();
        /// <summary>
        /// True whenever the ExportFeaturesProperties variable exists, even if it is empty; the
        /// variable's value is the export directory.
        /// </summary>
        public static bool IsExport => s_engine.ContainsVariable(Option.ExportFeaturesProperties.ToString());
        public static string ExportFileDirectory
        {
            get => (IsExport) ? s_engine.GetVariableString(Option.ExportFeaturesProperties.ToString()) : string.Empty;
            set => s_engine.SetVariableString(Option.ExportFeaturesProperties.ToString(), value, false);
        }
        public static string ExportFilePath => Path.Combine(ExportFileDirectory, "export.json");
        /// <summary>
        /// Unlike export, import also needs a non-empty rooted path, so a relative import path is
        /// ignored rather than resolved.
        /// </summary>
        public static bool IsImport
        {
            get
            {
                if (s_engine.ContainsVariable(Option.ImportFeaturesProperties.ToString()))
                {
                    var importPath = s_engine.GetVariableString(Option.ImportFeaturesProperties.ToString());
                    return !string.IsNullOrEmpty(importPath) && Path.IsPathRooted(importPath);
                }
                return false;
            }
        }
        public static string ImportFilePath => s_engine.GetVariableString(Option.ImportFeaturesProperties.ToString());
        public static bool IsFeatureCachingEnabled => s_engine.ContainsVariable("EnableCrossBuildFeatureCaching");
        /// <summary>
        /// Builds the cache file under LocalApplicationData, named from the BeBundleShortName
        /// variable plus .json, so every build of one bundle shares one file.
        /// </summary>
        public static string FeatureCachingFilePath => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bentley", "InstallerFeatures"), s_engine.GetVariableString("BeBundleShortName") + ".json");
        public static void SetFeatureState(string id, FeatureTreeNodeState state)
        {
            if (!s_exportDictionary.ContainsKey(id))
                s_exportDictionary.Add(id, state);
            else
                s_exportDictionary[id] = state;
        }
        public static void Setup(IEngine engine, SetupModel setupModel)
        {
            s_engine = engine;
            s_setupModel = setupModel;
        }
        /// <summary>
        /// The explicit import file wins over the cache file. With neither, or with a missing or
        /// relative file, the model comes back unchanged; otherwise the same model object is
        /// updated in place and returned.
        /// </summary>
        public static SetupModel ImportFeaturesProperties()
        {
            string importFilePath = null;

            if (IsImport)
                importFilePath = ImportFilePath;
            else if (IsFeatureCachingEnabled)
                importFilePath = FeatureCachingFilePath;

            // File.Exists returns false for a null path, so the case with no source at all also
            // ends here.
            if (!File.Exists(importFilePath) || !Path.IsPathRooted(importFilePath))
            {
                return s_setupModel;
            }
            var importedObj = JObject.Parse(File.ReadAllText(importFilePath));
            // Each feature entry needs Id and Selected. Selected must be a FeatureTreeNodeState
            // name such as Checked, which Enum.Parse matches case-sensitively, or parsing throws.
            var importedFeatureList = importedObj["features"]
                .Select(f => new KeyValuePair<string, FeatureTreeNodeState>(
                    f["Id"].ToString(),
                    (FeatureTreeNodeState)Enum.Parse(typeof(FeatureTreeNodeState), f["Selected"].ToString())))
                .ToList();
            var importedFeatures = new Dictionary<string, FeatureTreeNodeState>();
            // A repeated Id in the file makes Dictionary.Add throw.
            importedFeatureList.ForEach(f => importedFeatures.Add(f.Key, f.Value));
            s_setupModel.LayoutSettings.Features = InsertImportedFeatures(s_setupModel.LayoutSettings.Features, importedFeatures);
            // Applies each imported property in turn; Ids not already present in the layout are
            // dropped.
            importedObj["properties"].Select(p => JsonConvert.DeserializeObject<Property>(p.ToString())).ToList()
                .ForEach(importedProperty => { s_setupModel.LayoutSettings.Properties = InsertImportedProperties(s_setupModel.LayoutSettings.Properties, importedProperty); });
            return s_setupModel;
        }
        /// <summary>
        /// Returns a message for the user instead of throwing. It gives failure text when there is
        /// no rooted target, nothing to export, or the write throws, and success text otherwise.
        /// </summary>
        public static string ExportFeaturesProperties()
        {
            string exportFilePath = null;

            if (IsExport)
                exportFilePath = ExportFilePath;
            else if (IsFeatureCachingEnabled)
                exportFilePath = FeatureCachingFilePath;

            // Path.IsPathRooted returns false for null, so having neither export nor caching fails
            // here.
            if (!Path.IsPathRooted(exportFilePath))
            {
                return Resources.HelpMenu_ExportFailed_BodyText;
            }
            var export = new JObject();
            var featureList = new List<JObject>();
            // An explicit export without a Full or Passive display takes selections straight from
            // the layout's Selected flags. Every other case uses the dictionary filled by the UI,
            // which must not be empty.
            if (s_setupModel.Display != Display.Full && s_setupModel.Display != Display.Passive && IsExport)
            {
                foreach (var feature in s_setupModel.LayoutSettings.Features)
                {
                    featureList.AddRange(ParseFeature(feature));
                }
                export["features"] = new JArray(featureList);
            }
            else
            {
                if (s_exportDictionary.Count == 0)
                    return Resources.HelpMenu_ExportFailed_BodyText;
                foreach (var feature in s_exportDictionary)
                {
                    featureList.Add(new JObject(
                        new JProperty("Id", feature.Key),
                        new JProperty("Selected", feature.Value.ToString()))
                        );
                }
                export["features"] = new JArray(featureList);
            }
            // Property values go only into an explicit export; the cache file gets an empty
            // properties array.
            if (IsExport)
            {
                export["properties"] = new JArray(GetLayoutProperties());
            }
            else
            {
                export["properties"] = new JArray();
            }
            try
            {
                // Creates the target folder first, so a missing cache or export directory does not
                // make the write fail.
                Directory.CreateDirectory(Path.GetDirectoryName(exportFilePath));
                File.WriteAllText(exportFilePath, export.ToString());
            }
            catch (Exception ex)
            {
                return Resources.HelpMenu_ExportFailed_BodyText + ": " + ex.Message;
            }
            return Resources.HelpMenu_ExportSuccess_BodyText;
        }
        /// <summary>
        /// Walks every top-level node recursively so the dictionary matches the current tree before
        /// ExportFeaturesProperties runs.
        /// </summary>
        public static void PopulateExportDictionary(SetupViewModel setupViewModel)
        {
            foreach (var feature in setupViewModel.FeatureNodes)
            {
                ParseFeatureNodes(feature);
            }
        }
        /// <summary>
        /// Reads the names listed in LayoutSavePropertyList, split on commas or semicolons with
        /// empty entries dropped. A listed name that has no variable exports an empty value.
        /// </summary>
        private static List<JObject> GetLayoutProperties()
        {
            var propertyList = new List<JObject>();
            var propertyNames = s_engine.GetVariableString("LayoutSavePropertyList");
            foreach (var property in propertyNames.Split(",;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                //Value --> Id
                //value would be : [CONTEXTSERVICE_FEATURE]
                string propertyValue = string.Empty;
                if (s_engine.ContainsVariable(property))
                {
                    propertyValue = s_engine.GetVariableString(property);
                }
                // Only the first bracketed reference is resolved: with A set to 1, "x[A][B]"
                // becomes "x1[B]".
                if (propertyValue.Contains('[') && propertyValue.Contains(']'))
                {
                    var referencedName = propertyValue.Split('[')[1].Split(']').First();
                    var actualValue = s_engine.GetVariableString(referencedName);
                    propertyValue = propertyValue.Replace("[" + referencedName + "]", actualValue);
                }
                propertyList.Add(new JObject(
                        new JProperty("Id", property),
                        new JProperty("Value", propertyValue))
                        );
            }
            return propertyList;
        }
        /// <summary>
        /// Flattens the layout tree depth-first, parent before children. Only nodes with Optional
        /// == "yes" are emitted, but children of non-optional nodes are still visited. Selected
        /// "yes" maps to Checked and any other value to Unchecked.
        /// </summary>
        private static List<JObject> ParseFeature(FeatureNodeLayout featureLayout)
        {
            var featureList = new List<JObject>();
            if (featureLayout.Optional == "yes")
            {
                featureList.Add(new JObject(
                        new JProperty("Id", featureLayout.Id),
                        new JProperty("Selected", featureLayout.Selected == "yes" ? "Checked" : "Unchecked")));
            }
            if (featureLayout.Features.Count == 0)
            {
                return featureList;
            }
            var subFeature = new List<JObject>();
            featureLayout.Features.ForEach(feature =>
            {
                subFeature.AddRange(ParseFeature(feature));
            });
            featureList.AddRange(subFeature);
            return featureList;
        }
        /// <summary>
        /// Records IsCheckedInFeatureTree, so a partly checked parent keeps CheckedPartially. Vital
        /// nodes are left out of the dictionary, but their sub-features are still visited.
        /// </summary>
        private static void ParseFeatureNodes(FeatureViewModel node)
        {
            if (!node.IsVital)
            {
                if (!s_exportDictionary.ContainsKey(node.Id))
                    s_exportDictionary.Add(node.Id, node.IsCheckedInFeatureTree);
                else
                    s_exportDictionary[node.Id] = node.IsCheckedInFeatureTree;
            }
            if (node.SubFeatures.Count > 0)
            {
                foreach (var feature in node.SubFeatures)
                {
                    ParseFeatureNodes(feature);
                }
            }
        }
        /// <summary>
        /// Sets Selected in place at every level: Checked and CheckedPartially both become "yes",
        /// and Unchecked becomes "no". Features missing from the import keep their value, and Ids
        /// must match exactly.
        /// </summary>
        private static List<FeatureNodeLayout> InsertImportedFeatures(List<FeatureNodeLayout> featureNodeLayouts, Dictionary<string, FeatureTreeNodeState> importedFeature)
        {
            foreach (var featureNodeLayout in featureNodeLayouts)
            {
                if (importedFeature.ContainsKey(featureNodeLayout.Id))
                {
                    if (importedFeature[featureNodeLayout.Id] == FeatureTreeNodeState.CheckedPartially || importedFeature[featureNodeLayout.Id] == FeatureTreeNodeState.Checked)
                        featureNodeLayout.Selected = "yes";
                    else
                        featureNodeLayout.Selected = "no";
                }
                if (featureNodeLayout.Features.Count != 0)
                {
                    InsertImportedFeatures(featureNodeLayout.Features, importedFeature);
                }
            }
            return featureNodeLayouts;
        }
        /// <summary>
        /// Copies the value onto the first property with the same Id, compared case-sensitively;
        /// the list is changed in place and returned.
        /// </summary>
        private static List<Property> InsertImportedProperties(List<Property> properties, Property importedProperty)
        {
            foreach (var property in properties)
            {
                if (property.Id == importedProperty.Id)
                {
                    property.Value = importedProperty.Value;
                    break;
                }
            }
            return properties;
        }

        /// <summary>
        /// Removes the export page from the UI sequence when no export was requested. With an
        /// export, or without that page, the array comes back as given.
        /// </summary>
        public static string[] CheckUISequenceForExport(string[] uiPageNames)
        {
            //Get export page name
            const string exportFeaturesPropertiesPageName = "ProductFeaturesExportPage";
            if (!IsExport && uiPageNames.Contains(exportFeaturesPropertiesPageName))//If there is no export argument but product has export page
            {
                uiPageNames = uiPageNames.Where(page => page != exportFeaturesPropertiesPageName).ToArray();
            }
            return uiPageNames;
        }
        /// <summary>
        /// Finds a top-level feature by Id, or one of its direct sub-features when subFeatureId is
        /// given. It then reads the property named valueKey by reflection and returns it as text;
        /// any miss along the way gives null.
        /// </summary>
        public static string GetFeatureSelectedValue(string featureId, string subFeatureId, string valueKey)
        {
            var feature = s_setupModel?.LayoutSettings?.Features.FirstOrDefault(f => f.Id == featureId);
            var targetFeature = !string.IsNullOrEmpty(subFeatureId) ? feature?.Features.FirstOrDefault(f => f.Id == subFeatureId) : feature;
            if (targetFeature is not null)
            {
                return targetFeature.GetType().GetProperty(valueKey)?.GetValue(targetFeature)?.ToString();
            }
            return null;
        }
    }
}
