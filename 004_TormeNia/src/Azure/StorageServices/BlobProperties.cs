using System;

namespace Azure.StorageServices
{
    /// <summary>
    /// The Properties element of a blob in a storage listing; nothing reads its values yet.
    /// </summary>
    [Serializable]
    public class BlobProperties
    {
    }
}
