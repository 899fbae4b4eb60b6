/*
 * Holds an object's visibility, highlight and transparency as XML attributes, with a
 * field-by-field Clone.
 */
namespace CaldaRel.Topics
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    [XmlRoot("visibilityParameter")]
    public class VisibilityParameter : System.ICloneable
    {
        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        [XmlAttribute("highlight")]
        public bool Highlight { get; set; }

        /// <summary>
        /// With DefaultValue 0.0, XmlSerializer omits the transparency attribute when it is zero,
        /// and a missing attribute reads back as zero.
        /// </summary>
        [XmlAttribute("transparency")]
        [DefaultValue(0.0)]
        public double Transparency { get; set; }

        public object Clone()
        {
            return new VisibilityParameter
            {
                Visible = this.Visible,
                Highlight = this.Highlight,
                Transparency = this.Transparency,
            };
        }

        /// <summary>
        /// Equality is delegated to the ComplexEquals extension.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.ComplexEquals(obj);
        }

        public override string ToString()
        {
            return CustomVisualizer.ToString(this);
        }
    }
}
