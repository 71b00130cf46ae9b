using System;
using System.IO;
using System.Reflection;
using WixInstallBA.CLI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WixInstallBA.Tests
{
    /// <summary>
    /// A bundle folder in temp holding the shipped Setup.lyt, with the plain engine over a
    /// command line and the model set up as WixInstallBA.Run sets it up.
    /// </summary>
    internal sealed class TestBundle : IDisposable
    {
        public TestBundle(string commandLine = "", Display display = Display.None, LaunchAction action = LaunchAction.Install, string packageData = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "bundle-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.lyt"), Path.Combine(Folder, "Setup.lyt"));
            if (packageData != null)
            {
                File.WriteAllText(Path.Combine(Folder, "BootstrapperApplicationData.xml"), packageData);
            }
            // Each bundle stands for a new process, which starts with no collected feature states.
            var exportDictionary = (System.Collections.IDictionary)typeof(CliConfigFile).GetField("s_exportDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            exportDictionary.Clear();
            Command = new BootstrapperCommand(action, display, commandLine);
            Engine = new Engine(null, Command, Folder);
            Model = new SetupModel(Engine, Command);
            Model.LayoutSettings = Util.LoadLayoutSettings(Engine);
            CommandLine.Setup(Engine, Model, Command);
            CliConfigFile.Setup(Engine, Model);
        }

        public string Folder { get; }
        public BootstrapperCommand Command { get; }
        public Engine Engine { get; }
        public SetupModel Model { get; }

        public void Dispose()
        {
            Engine.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
