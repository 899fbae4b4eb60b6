/*
 * Holds one XML Check element, reading its md5 and exist attributes into these fields.
 */
namespace VdcInterfaces
{
    using System.Xml.Serialization;

    [XmlRoot("Check")]
    public struct ScreenShotFileCheck
    {
        [XmlAttribute("md5")]
        public string MD5;

        [XmlAttribute("exist")]
        public bool Exist;
    }
}
