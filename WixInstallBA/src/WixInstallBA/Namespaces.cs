// The payload readers' Attribute is the payload library's, not System.Attribute.
global using Attribute = Bentley.InstallFramework.Common.Attribute;
// CliConfigFile.cs and CommandLine.cs import these namespaces; the types they use live in
// WixInstallBA itself.
namespace WixInstallBA.Models.FeatureModels { }
namespace WixInstallBA.InstallStates { }
namespace WixInstallBA.ExecuteActions { }
// The payload readers import this one; their bundle data classes live in Bentley.InstallFramework.Common.
namespace ExtractPayloadInfo.BundleData { }
