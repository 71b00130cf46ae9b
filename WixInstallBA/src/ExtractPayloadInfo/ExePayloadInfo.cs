/*
 * Describes an external EXE payload that is not a WiX bundle, taking product name, file version
 * and language from the file's Win32 version resource. ID and SHA256 are recomputed from the file
 * path on every access. Load failures are only logged, without touching the exit code, so the
 * payload is still returned with whatever attributes were added before the failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Bentley.InstallFramework.Common;
using WixToolset.Dtf.WindowsInstaller;
using System.Diagnostics;
using Logos.Utility;

namespace ExtractPayloadInfo
{
    class ExePayloadInfo : IPayloadInfo
    { 
        #region Member Variables
        private readonly List<Attribute> _attributes = new List<Attribute>();
        #endregion

        #region Properties
        /// <summary>
        /// Not stored: GuidUtility.Create runs again over the path on each read of ID.
        /// </summary>
        public Guid ID => GuidUtility.Create(FilePath);
        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName { get; }
        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.Exe;

        public PayloadType PayloadType { get; }

        public IEnumerable<Attribute> Attributes => _attributes;
        #endregion


        #region Constructor(s)

        public ExePayloadInfo(string exeFilePath, PayloadType payloadType, string fileName = default)
        {
            FilePath = exeFilePath;
            PayloadType = payloadType;
            FileName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(FilePath) : fileName;

            try
            {
                // Throws FileNotFoundException for a missing file, which the catch below only
                // logs.
                var versionInfo = FileVersionInfo.GetVersionInfo(FilePath);

                _attributes.Add(new Attribute { Name = Util.ProductName, Value = versionInfo.ProductName});
                _attributes.Add(new Attribute { Name = Util.VersionName, Value = versionInfo.FileVersion});
                // Stored under LanguageNameWithPostfix rather than LanguageName. The value is the
                // version resource's language text, not a numeric language id.
                _attributes.Add(new Attribute { Name = Util.LanguageNameWithPostfix, Value = versionInfo.Language });
                _attributes.ForEach(attribute =>
                {
                    ConsoleLogger.Logger.Write($"Payload '{FileName}' found attribute {attribute}");
                });
            }
            catch (Exception ex)
            {
                ConsoleLogger.Logger.Write($"EXE payload '{exeFilePath}' info failed to load", ex);
            }
        }

        #endregion

    }
}
