/*
 * Collects BeBootstrapperApplication extensions built from assembly names, then registers them,
 * writing failures to the engine log instead of throwing. LoadExtensions or LoadExtension fill the
 * list first. RegisterExtensions then calls Register on every extension in the list, so it belongs
 * after loading, and a second call registers the earlier extensions again.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;
using System.Windows.Forms;
using System.Windows;
using System.Security.Principal;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace WixInstallBA
{
    class BeBoostrapperExtensions
    {
        private List<BeBootstrapperApplication> _bootstrapperExtensions = new List<BeBootstrapperApplication>();
        private static SetupModel SetupModel => WixInstallBA.SetupModel;

        public void LoadExtensions(IEnumerable<string> assemblyNames)
        {
            // A null list loads nothing.
            if (assemblyNames == null)
            {
                // Just do nothing
                return;
            }

            foreach (string assemblyName in assemblyNames)
            {
                LoadExtension(assemblyName);
            }
        }

        public void LoadExtension(string assemblyName)
        {
            try
            {
                BeBootstrapperApplication extension = new BeBootstrapperApplication(assemblyName);

                if (null != extension)
                {
                    foreach (BeBootstrapperApplication ext in _bootstrapperExtensions)
                    {
                        // Duplicates are detected by FullName ignoring case, so the first
                        // extension loaded is kept and later ones with the same name are dropped.
                        if (extension.FullName.ToLower() == ext.FullName.ToLower())
                        {
                            // Do not load the same extension twice
                            return;
                        }
                    }

                    _bootstrapperExtensions.Add(extension);
                }
            }
            catch (Exception ex)
            {
                // A failed load is logged with the exception message and skipped, and the
                // remaining names still load.
                SetupModel.Engine.Log(LogLevel.Error, String.Format("Failed to load assembly {0}: {1}", assemblyName, ex.Message));
            }
        }

        public void RegisterExtensions()
        {
            foreach (BeBootstrapperApplication extension in _bootstrapperExtensions)
            {
                try
                {
                    // A failing Register is logged and does not stop the remaining extensions from
                    // registering.
                    extension.Register();
                }
                catch (Exception ex)
                {
                    SetupModel.Engine.Log(LogLevel.Error, string.Format("Cannot load extension with {0}\r\n ERROR:\r\n {1}", extension.FullName, ex.Message));
                }
            }
        }
    }
}
