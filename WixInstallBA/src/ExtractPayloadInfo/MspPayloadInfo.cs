/*
 * Describes an MSP patch payload. The ID comes from the summary information RevisionNumber, and
 * the display name and classification come from the patch's MsiPatchMetadata table. The summary
 * stream is opened with false, that is not for update, and stays open while LoadMspProperties
 * opens the patch as a database and runs one parameterized query per entry in s_mspProperties. Any
 * failure is logged and marks the run failed through Environment.ExitCode, keeping attributes
 * already added.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Bentley.InstallFramework.Common;
using WixToolset.Dtf.WindowsInstaller;

namespace ExtractPayloadInfo
{
    class MspPayloadInfo : IPayloadInfo
    {
        /// <summary>
        /// Keys are Property values in MsiPatchMetadata. Classification is written under the
        /// literal name "classification" rather than a Util constant.
        /// </summary>
        static readonly Dictionary<string, string> s_mspProperties = new Dictionary<string, string>()
        {
            {"DisplayName", Util.ProductName},
            {"Classification", "classification"}
        };

        #region Member Variables
        private readonly List<Attribute> _attributes = new List<Attribute>();
        #endregion

        #region Properties
        public Guid ID { get; }
        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName { get; }
        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.Msp;
        public PayloadType PayloadType { get; }

        public IEnumerable<Attribute> Attributes => _attributes;
        #endregion

        #region Constructor(s)
        public MspPayloadInfo(string mspFilePath, PayloadType payloadType, string fileName = default)
        {
            PayloadType = payloadType;
            FilePath = mspFilePath;
            FileName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(FilePath) : fileName;

            try
            {
                using (var summaryInfo = new SummaryInfo(FilePath, false))
                {
                    // Guid.Parse throws FormatException when RevisionNumber is not exactly one
                    // GUID; the catch below turns that into a failed run.
                    ID = Guid.Parse(summaryInfo.RevisionNumber);

                    ConsoleLogger.Logger.Write($"Payload '{FileName}' Revision number is {ID}");

                    LoadMspProperties();
                }
            }
            catch (Exception ex)
            {
                ConsoleLogger.Logger.Write($"MSP payload '{mspFilePath}' info failed to load", ex);
                Environment.ExitCode = -1;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Produces one attribute per metadata entry, in dictionary order, and appends each one
        /// after logging it.
        /// </summary>
        private void LoadMspProperties()
        {
            using (var database = new Database(FilePath))
            {
                // ToList forces every query to run before the database is disposed at the end of
                // the using block.
                var attributes =
                    s_mspProperties.
                        Select
                        (
                            property =>
                            {
                                string query = "SELECT `Value` FROM `MsiPatchMetadata` WHERE `Property`=?";
                                // The property name is bound to the ? through a record. Only the
                                // first matching row is used. When a property has no row,
                                // indexing throws, and the catch in the constructor fails the run.
                                string value = database.ExecuteStringQuery(query, new Record(property.Key))[0];

                                return new Attribute
                                {
                                    Name = property.Value,
                                    Value = value
                                };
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
