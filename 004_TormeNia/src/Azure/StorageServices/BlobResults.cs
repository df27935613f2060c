/*
 * Maps an XML blob listing rooted at EnumerationResults onto objects for XmlSerializer. The
 * endpoint and container come from attributes, and each Blob carries a name and properties.
 */
using System;
using System.Xml.Serialization;

namespace Azure.StorageServices
{
    [Serializable]
    [XmlRoot("EnumerationResults")]
    public class BlobResults
    {
        [XmlAttribute("ServiceEndpoint")]
        public string ServiceEndpoint;
        [XmlAttribute("ContainerName")]
        public string ContainerName;

        [XmlArray("Blobs")]
        public Blob[] Blobs;
    }

    [Serializable]
    public class Blob
    {
        public string Name;
        [XmlElement("Properties")]
        public BlobProperties Properties;
    }
}
