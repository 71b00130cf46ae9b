using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WixInstallBA.Tests")]
