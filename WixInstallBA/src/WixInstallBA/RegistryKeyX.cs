using Microsoft.Win32;

namespace WixInstallBA
{
    /// <summary>
    /// A registry hive opened in an explicit 32 or 64-bit view, whatever the process's bitness.
    /// </summary>
    public class RegistryKeyX
    {
        private readonly RegistryKey _key;

        private RegistryKeyX(RegistryHive hive, RegistryViewX view)
        {
            _key = RegistryKey.OpenBaseKey(hive, view == RegistryViewX.X64 ? RegistryView.Registry64 : view == RegistryViewX.X86 ? RegistryView.Registry32 : RegistryView.Default);
        }

        public static RegistryKeyX LocalMachine64 => new RegistryKeyX(RegistryHive.LocalMachine, RegistryViewX.X64);

        public static RegistryKeyX LocalMachine32 => new RegistryKeyX(RegistryHive.LocalMachine, RegistryViewX.X86);

        /// <summary>
        /// Opens for writing when the options ask to set values or create keys; null when the key
        /// does not exist.
        /// </summary>
        public RegistryKey OpenSubKey(string name, Regoptions options)
        {
            return _key.OpenSubKey(name, (options & (Regoptions.SetValue | Regoptions.CreateSubKey)) != 0);
        }
    }
}
