/*
 * XML-serializable data types for collaboration topics, their screenshots, and a generic API
 * result. Topic and screenshot properties map to XML attributes. Fields marked XmlIgnore stay
 * runtime-only.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Net.Http;

namespace VdcInterfaces
{
    [Serializable]
    [XmlRoot("Topic")]
    public class TopicHeader
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stored as an integer, unlike the string topic id.
        /// </summary>
        [XmlAttribute("prjId")]
        public int IdProject { get; set; }

        [XmlAttribute("author")]
        public string Author { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("heading")]
        public string heading { get; set; }

        [XmlAttribute("selected")]
        public int selected { get; set; }

        /// <summary>
        /// Status, Tag and the three Deleted fields are never written to or read from the XML.
        /// </summary>
        [XmlIgnore]
        public string Status { get; set; }

        [XmlIgnore]
        public string Tag { get; set; }

        [XmlAttribute("number")]
        public int VersionNumber { get; set; }

        [XmlIgnore]
        public DateTime Uploaded { get; set; }

        [XmlAttribute("uploaded")]
        public string UploadedString { get { return Uploaded.ToString(@"o"); } set { Uploaded = DateTime.Parse(value); } }
        
        [XmlIgnore]
        public DateTime Posted { get; set; }

        /// <summary>
        /// Written with the current culture's default format, so a file written under one culture
        /// may fail to parse under another.
        /// </summary>
        [XmlAttribute("posted")]
        public string PostedString { get { return Posted.ToString(); } set { Posted = DateTime.Parse(value); } }

        [XmlAttribute("summary")]
        public string summary { get; set; }

        [XmlAttribute("text")]
        public string text { get; set; }

        [XmlAttribute("user")]
        public string UploadedUser { get; set; }

        [XmlIgnore]
        public bool? Deleted { get; set; }

        [XmlIgnore]
        public DateTime? DeletedTime { get; set; }

        [XmlIgnore]
        public string DeletedUser { get; set; }
    }

    [Serializable]
    [XmlRoot("ScreenShot")]
    public class Screenshot
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("idTopic")]
        public string IdTopic { get; set; }

        [XmlAttribute("idComment")]
        public string IdComment { get; set; }

        [XmlAttribute("startVersion")]
        public int StartVersion { get; set; }

        [XmlAttribute("endVersion")]
        public int EndVersion { get; set; }

        [XmlAttribute("md5")]
        public string Md5 { get; set; }

        [XmlAttribute("hasFile")]
        public bool HasFile { get; set; }

        [XmlAttribute("isInternal")]
        public bool IsInternal { get; set; }
    }
    
    /// <summary>
    /// Carries no XML attributes: an HTTP-style status code, a message and the parsed XML payload.
    /// </summary>
    public class APIResult
    {

        public int StatusCode { get; set; }

        public string Message { get; set; }
        
        public XElement Result { get; set; }

    }    
}
