namespace ExtractPayloadInfo
{
    /// <summary>
    /// Defines strategies for deriving the Payload ID in a specific manner.
    /// </summary>
    internal enum PayloadIdStrategy
    {
        /// <summary>
        /// The Payload ID is a key to a map, using the embedded "<see cref="BurnCommon.Provider"/>" element.
        /// </summary>
        ProviderKey,

        /// <summary>
        /// The Payload ID is a SHA256 hash of the binary Payload, in Guid format.
        /// </summary>
        ContentHashGuid
    }
}
