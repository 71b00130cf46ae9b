/*
 * Holds the path, payload type and display name of a CAB payload without opening the file in the
 * constructor, so ID and SHA256 are worked out from FilePath only when they are read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Bentley.InstallFramework.Common;
using Logos.Utility;

namespace ExtractPayloadInfo
{
    /// <summary>
    /// Describes a CAB payload. It has no attributes, and its ID is rebuilt from the file path on
    /// each read.
    /// </summary>
    class CabPayloadInfo : IPayloadInfo
    {
        #region Member Variables
        private readonly List<Attribute> _attributes = new List<Attribute>();
        #endregion

        #region Properties
        public Guid ID => GuidUtility.Create(FilePath);
        /// <summary>
        /// Recomputed on every read rather than cached.
        /// </summary>
        public string SHA256 => Util.GetSha256Hash(FilePath);

        public string FileName { get; }
        public string FilePath { get; }

        public ContainerType ContainerType => ContainerType.Cab;

        public PayloadType PayloadType { get; }

        public IEnumerable<Attribute> Attributes => _attributes;
        #endregion

        #region Constructor(s)

        public CabPayloadInfo(string cabFilePath, PayloadType payloadType, string fileName = default)
        {
            FilePath = cabFilePath;
            PayloadType = payloadType;
            // A null, empty or whitespace name falls back to the last path segment, so
            // "C:\pay\data.cab" gives "data.cab".
            FileName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(FilePath) : fileName;
        }
        #endregion
    }
}
