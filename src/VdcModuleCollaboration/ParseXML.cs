/*
 * Topic records plus helpers for strings and XML. TopicInfo is a plain record whose text form
 * comes from CustomVisualizer. The TryParse extension methods turn strings into numbers, dates and
 * time spans, and fall back to a default (0, null, DateTime.MinValue or a zero span) when the text
 * does not parse. They also convert between objects and XML with XmlSerializer.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Globalization;

namespace VdcModuleCollaboration
{
    /// <summary>
    /// Plain record for one topic. heading and syncState start as empty strings, the other strings
    /// as null, and the dates as DateTime.MinValue.
    /// </summary>
    public class TopicInfo
    {
        public string id;
        public string author;
        public string prjId;
        public string description;
        public string heading = "";
        public string selected;
        public DateTime posted;
        public string summary;
        public string text;
        public string syncState = "";
        public DateTime uploaded;
        public string user;
        public long number;
        public DateTime modified;
        public bool Deleted;
        public bool dirty;

        public override string ToString()
        {
            return CustomVisualizer.ToString(this);
        }
    }

    public static class TryParse
    {
        public static int TryParseInt(this string text)
        {
            var result = 0;
            // NumberStyles.Any with the invariant culture accepts forms like 1,234 or (5), read as
            // 1234 and -5. Failure also yields 0, so a real 0 and unreadable text look the same.
            if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }

        public static double TryParseDouble(this string text)
        {
            var result = 0.0;
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }
        public static DateTime? ToDateTime(this string s)
        {
            DateTime result;
            // Uses the current culture, unlike the numeric parsers, and gives null for unparsable
            // text.
            if (!DateTime.TryParse(s, out result))
                return null;
            return result;
        }
        public static DateTime TryParseTime(this string s)
        {
            DateTime result;
            // Marks failure with DateTime.MinValue rather than null.
            if (!DateTime.TryParse(s, out result))
                return DateTime.MinValue;
            return result;
        }
        public static TimeSpan ToTimeSpan(this string s)
        {
            TimeSpan result;
            // Every m and h is removed before parsing, so 1:30m reads as one hour thirty minutes.
            // A bare number left over, as from 5h, is read as days.
            if (!TimeSpan.TryParse(s.Replace("m", "").Replace("h", ""), out result))
                return new TimeSpan();
            return result;
        }
        public static List<T> DeserializeToList<T>(this XElement xelement)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var serializedList = new List<T>();
            // A null element gives an empty list rather than an error.
            if (xelement == null)
                return serializedList;
            // Each child element is deserialized on its own as a T.
            foreach (var item in xelement.Elements())
            {
                // Each child must carry the root element name XmlSerializer expects for T, or
                // Deserialize throws. The parent's own name is not checked.
                var xmlReader = new StringReader(item.ToString());
                var deserializedItem = xmlSerializer.Deserialize(xmlReader);
                serializedList.Add((T)deserializedItem);
            }
            return serializedList;
        }

        // convert an object to xml
        public static string GetXMLFromObject(this object o)
        {
            var xmlns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            xmlns.Add("", "");
            var serializer = new XmlSerializer(o.GetType());

            using (StringWriter sww = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sww))
                {
                    serializer.Serialize(writer, o, xmlns);
                    return sww.ToString();
                }
            }
        }
    }
}
