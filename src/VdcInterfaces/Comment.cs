/*
 * XML form of a single comment on a topic, with its posting time stored as text.
 */
using System;
using System.Xml.Serialization;

namespace VdcInterfaces
{
    [Serializable]
    [XmlRoot("Check")]
    public class Comment
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public DateTime Posted { get; set; }

        /// <summary>
        /// Posted is written and read with the current culture's default format, so round-tripping
        /// depends on the same culture.
        /// </summary>
        [XmlAttribute("posted")]
        public string PostedString { get { return Posted.ToString(); } set { Posted = DateTime.Parse(value); } }

        [XmlAttribute("author")]
        public string Author { get; set; }


        [XmlAttribute("text")]
        public string Text { get; set; }
    }
}
