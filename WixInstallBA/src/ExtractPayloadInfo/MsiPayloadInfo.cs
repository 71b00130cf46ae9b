/*
 * Describes an MSI payload from two reads of the package. The summary information gives the ID
 * from RevisionNumber and the architecture from Template. The Property table then supplies the
 * four values listed in s_msiProperties. The summary stream is opened with false, that is not for
 * update, and stays open while LoadMsiProperties opens the database. Any failure is logged and
 * marks the run failed through Environment.ExitCode, keeping attributes already added.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Bentley.InstallFramework.Common;
using WixToolset.Dtf.WindowsInstaller;

namespace ExtractPayloadInfo
{
    class MsiPayloadInfo : IPayloadInfo
    {
        /// <summary>
        /// Maps MSI Property table names (keys) to the attribute names written out (values).
        /// </summary>
        private static readonly Dictionary<string, string> s_msiProperties = new Dictionary<string, string>()
        {
            {"ProductName", Util.ProductName},
            {"ProductVersion", Util.VersionName},
            {"UpgradeCode", Util.UpgradeCodeName},
            {"ProductLanguage", Util.LanguageName}
        };

        #region Member Variables
        private readonly List<Attribute> _attributes = new List<Attribute>();
        #endregion

        #region Public Properties
        public Guid ID { get; }
        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName { get; }
        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.Msi;

        public PayloadType PayloadType { get; }

        public IEnumerable<Attribute> Attributes => _attributes;
        #endregion

        #region Constructor(s)

        public MsiPayloadInfo(string msiFilePath, PayloadType payloadType, string fileName = null)
        {
            FilePath = msiFilePath;
            PayloadType = payloadType;
            FileName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(FilePath) : fileName;

            try
            {
                using (var summaryInfo = new SummaryInfo(msiFilePath, false))
                {
                    // RevisionNumber holds the package code. Guid.Parse accepts the braced "{...}"
                    // form and throws FormatException for anything else, which fails the payload
                    // through the catch below.
                    ID = Guid.Parse(summaryInfo.RevisionNumber);

                    ConsoleLogger.Logger.Write($"Payload '{FileName}' Revision number is {ID}");

                    // Determine architecture attribute
                    var template = summaryInfo.Template.ToUpperInvariant();
                    // Template is upper-cased first, so "x64;1033" or "Intel64;1033" give "X64",
                    // while "Intel;1033" or any other platform give "X86".
                    var architectureValue = template.Contains("X64") || template.Contains("INTEL64") ? "X64" : "X86";
                    var architecture = new Attribute { Name = Util.ArchitectureName, Value = architectureValue };
                    ConsoleLogger.Logger.Write($"Payload '{FileName}' found attribute {architecture}");
                    _attributes.Add(architecture);

                    LoadMsiProperties();
                }
            }
            catch (Exception ex)
            {
                ConsoleLogger.Logger.Write($"MSI payload '{msiFilePath}' info failed to load", ex);
                Environment.ExitCode = -1;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs one property query per entry of s_msiProperties and appends the results after the
        /// architecture attribute.
        /// </summary>
        private void LoadMsiProperties()
        {
            using (var database = new Database(FilePath))
            {
                // ToList runs all queries while the database is still open; left deferred, the
                // LINQ would query after Dispose.
                var attributes =
                    s_msiProperties.
                        Select(property =>
                            new Attribute
                            {
                                Name = property.Value,
                                Value = database.ExecutePropertyQuery(property.Key)
                            }
                        ).ToList();

                attributes.ForEach(attribute =>
                {
                    ConsoleLogger.Logger.Write($"Payload '{FileName}' found attribute {attribute}");
                    _attributes.Add(attribute);
                });
            }
        }

        #endregion

    }

}
