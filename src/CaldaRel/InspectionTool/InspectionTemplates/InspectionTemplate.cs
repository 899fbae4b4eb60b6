/*
 * Defines the XmlSerializer shape of an inspection template: a name attribute plus a properties
 * list of column definitions. Each column has a type (image, text or option), a name, a required
 * flag and an optional length limit. Option columns can also carry a list of options, each with an
 * optional marker color. ShouldSerialize methods keep default values out of the written XML.
 * Colors are written as their WPF Colors name when one matches, otherwise as the Color string, and
 * are read back through ColorConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Media;

namespace CaldaRel.InspectionTool.InspectionTemplates
{
    public class InspectionTemplate
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlArray(ElementName = "properties"), XmlArrayItem(ElementName = "property")]
        public List<ColumnDefinition> Columns { get; set; }

        public class ColumnDefinition
        {
            /// <summary>
            /// A value of 0 means no length limit. It is also the default, and it is omitted when
            /// saving.
            /// </summary>
            public const int Unlimited = 0;
            public enum ColumnType
            {
                [XmlEnum(Name = "image")] Image,
                [XmlEnum(Name = "text")] Text,
                [XmlEnum(Name = "option")] Option
            }

            /// <summary>
            /// The MaxLength and IsMarkerOption defaults match what their ShouldSerialize methods
            /// omit, so a missing attribute reads back unchanged. Options starts null. IsRequired
            /// and Type are always written.
            /// </summary>
            public ColumnDefinition()
            {
                MaxLength = Unlimited;
                IsRequired = false;
                Type = ColumnType.Text;
                Name = string.Empty;
            }

            [XmlAttribute(AttributeName = "type")]
            public ColumnType Type { get; set; }

            [XmlAttribute(AttributeName = "name")]
            public string Name { get; set; }

            [XmlAttribute(AttributeName = "required")]
            public bool IsRequired { get; set; }

            [XmlAttribute(AttributeName = "maxlength")]
            public int MaxLength { get; set; }

            [XmlArray(ElementName = "options"), XmlArrayItem(ElementName = "option")]
            public List<Option> Options { get; set; }

            [XmlAttribute(AttributeName = "setmarkercolor")]
            public bool IsMarkerOption { get; set; }

            /// <summary>
            /// XmlSerializer calls ShouldSerializeX by convention to decide whether to write X. An
            /// empty option list is dropped, so it reads back as null.
            /// </summary>
            public bool ShouldSerializeOptions()
            {
                return Options != null && Options.Count > 0;
            }

            public bool ShouldSerializeMaxLength()
            {
                return MaxLength != Unlimited;
            }

            public bool ShouldSerializeIsMarkerOption()
            {
                return IsMarkerOption;
            }

            public class Option
            {

                /// <summary>
                /// Maps each predefined Colors value to its property name. Colors that share a
                /// value under several names keep whichever name is enumerated last.
                /// </summary>
                private static Dictionary<Color, string> knownColors;
                static Option()
                {
                    // initialize known marker colors map
                    knownColors = new Dictionary<Color, string>();
                    // Reflection over the public static Color properties of Colors fills the map
                    // once, when the static constructor runs.
                    foreach (var prop in typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p => p.PropertyType == typeof(Color)))
                    {
                        knownColors[(Color)prop.GetValue(null)] = prop.Name;
                    }
                }

                [XmlAttribute(AttributeName = "text")]
                public string Text { get; set; }

                [XmlIgnore]
                public Color MarkerColor { get; set; }

                [XmlAttribute(AttributeName = "color")]
                public string XmlColor
                {
                    // A known color gives its name, such as Red. Any other color gives
                    // Color.ToString(), a hex string like #FF102030.
                    get
                    {
                        string str;
                        if(!knownColors.TryGetValue(MarkerColor, out str))
                        {
                            str = MarkerColor.ToString();
                        }
                        return str;
                    }
                    set
                    {
                        // A null or empty value leaves MarkerColor unchanged. An unparsable string
                        // makes ColorConverter throw, which fails deserialization of the template.
                        if (!string.IsNullOrEmpty(value))
                        {
                            MarkerColor = (Color)ColorConverter.ConvertFromString(value);
                        }
                            
                    }
                }

                [XmlAttribute(AttributeName = "default")]
                public bool IsDefault { get; set; }

                /// <summary>
                /// The default attribute is written only when it is true.
                /// </summary>
                public bool ShouldSerializeIsDefault()
                {
                    return IsDefault;
                }
            }
        }
    }
}
