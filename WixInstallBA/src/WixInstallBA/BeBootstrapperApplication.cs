using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    /// <summary>
    /// An extension assembly in the extracted temp folder, whose IBeBootstrapperApplication
    /// classes register with the running application.
    /// </summary>
    public class BeBootstrapperApplication
    {
        private readonly Assembly _assembly;

        /// <summary>
        /// Loads the assembly at once, so a missing or bad file throws here.
        /// </summary>
        public BeBootstrapperApplication(string assemblyName)
        {
            _assembly = Assembly.LoadFrom(Path.Combine(WixInstallBA.SetupModel.SafeStringVariable("WixExtractedTempFolder"), assemblyName));
        }

        /// <summary>
        /// The application the extensions register with; set before RegisterExtensions.
        /// </summary>
        public static IDefaultBootstrapperApplication Application { get; set; }

        public string FullName => _assembly.FullName;

        /// <summary>
        /// Creates each concrete IBeBootstrapperApplication of the assembly and registers it.
        /// </summary>
        public void Register()
        {
            foreach (Type type in _assembly.GetTypes().Where(t => typeof(IBeBootstrapperApplication).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                ((IBeBootstrapperApplication)Activator.CreateInstance(type)).Register(Application);
            }
        }
    }
}
