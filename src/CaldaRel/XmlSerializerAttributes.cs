/*
 * Declares three attributes for marking serialized members. Each one carries a single bool that
 * its constructor sets.
 */
using System;

namespace CaldaRel
{
  /// <summary>
  /// Internal, so it can be applied only inside this assembly, unlike the two public attributes
  /// below.
  /// </summary>
  internal class XmlIgnoreVdcSerializer : Attribute
  {
    public XmlIgnoreVdcSerializer(bool ignore)
    {
      Ignore = ignore;
    }

    public bool Ignore { get; set; }
  }

  public class XmlSerializeAsRelativePathAttribute : Attribute
  {
    public XmlSerializeAsRelativePathAttribute(bool bSerializeAsRelativePathAttribute)
    {
      SerializeAsRelativePathAttribute = bSerializeAsRelativePathAttribute;
    }

    public bool SerializeAsRelativePathAttribute { get; set; }
  }

  public class XmlSerializeListAsValueTypesAttribute : Attribute
  {
    public XmlSerializeListAsValueTypesAttribute(bool serializeListAsValueTypes)
    {
      SerializeListAsValueTypes = serializeListAsValueTypes;
    }

    public bool SerializeListAsValueTypes { get; set; }
  }
}
