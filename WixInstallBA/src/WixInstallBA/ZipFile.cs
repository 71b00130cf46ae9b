using System;

namespace WixInstallBA
{
    /// <summary>
    /// A zip archive on disk, unpacked with System.IO.Compression.
    /// </summary>
    public class ZipFile
    {
        private readonly string _path;

        public ZipFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Unpacks every entry under the destination folder; false when that fails.
        /// </summary>
        public bool UnzipFiles(string destinationFolder)
        {
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(_path, destinationFolder);
                return true;
            }
            catch (Exception ex)
            {
                WixInstallBA.SetupModel?.Engine.Log(WixToolset.BootstrapperApplicationApi.LogLevel.Error, $"UnzipFiles: Cannot unzip {_path} to {destinationFolder}: {ex.Message}");
                return false;
            }
        }
    }
}
