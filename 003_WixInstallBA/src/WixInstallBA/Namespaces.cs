// CliConfigFile.cs and CommandLine.cs import these namespaces; the types they use live in
// WixInstallBA itself.
namespace WixInstallBA.Models.FeatureModels { }
namespace WixInstallBA.InstallStates { }
namespace WixInstallBA.ExecuteActions { }
