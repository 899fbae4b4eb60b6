/*
 * Plain data classes for XML serialization: a main project and a project. Each stores id, name and
 * description as attributes on its root element, and a project points at its main project through
 * mainprojectid.
 */
using System.Xml;
using System.Xml.Serialization;

namespace VdcInterfaces
{
    [XmlRoot("MainProject")]
    public class MainProject
    {
        [XmlAttribute("id")]
        public int Id { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }
    }

    [XmlRoot("Project")]
    public class Project
    {
        [XmlAttribute("id")]
        public int Id { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }
        /// <summary>
        /// Holds the Id of a MainProject. When the attribute is absent, deserialization leaves it
        /// at 0.
        /// </summary>
        [XmlAttribute("mainprojectid")]
        public int MainProjectId { get; set; }
    }
}
