/*
 * XML-serializable version of a collaboration topic. Each property maps to an attribute, and the
 * posted and uploaded times are stored as strings.
 */
using System;
using System.Xml.Serialization;

namespace VdcInterfaces
{
    [Serializable]
    [XmlRoot("Version")]
    public class TopicVersion
    {

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("idTopic")]
        public string IdTopic { get; set; }

        [XmlAttribute("author")]
        public string Author { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("heading")]
        public string Heading { get; set; }
        
        [XmlIgnore]
        public DateTime Posted { get; set; }

        /// <summary>
        /// Uses the current culture's default format, unlike UploadedString's round-trip "o"
        /// format, so only Uploaded round-trips independently of culture.
        /// </summary>
        [XmlAttribute("posted")]
        public string PostedString { get { return Posted.ToString(); } set { Posted = DateTime.Parse(value); } }

        [XmlAttribute("selected")]
        public bool IsSelected { get; set; }

        [XmlAttribute("summary")]
        public string Summary { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlAttribute("priority")]
        public string Priority { get; set; }

        [XmlAttribute("status")]
        public string Status { get; set; }

        /// <summary>
        /// A public field with no XML attribute, so XmlSerializer writes it as a child element, not
        /// an attribute.
        /// </summary>
        public string Tag;

        [XmlAttribute("number")]
        public int Number { get; set; }

        [XmlIgnore]
        public DateTime Uploaded { get; set; }

        [XmlAttribute("uploaded")] 
        public string UploadedString {
            get { return Uploaded.ToString(@"o"); }
            set { Uploaded = DateTime.Parse(value); }
        }

        [XmlAttribute("md5")]
        public string Md5 { get; set; }

        [XmlAttribute("uploadedUser")]
        public string UploadedUser { get; set; }

        

    }
}
