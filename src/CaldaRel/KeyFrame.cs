/*
 * Holds one key frame as six coordinates X, Y, Z, LX, LY, LZ, a value T and an optional tilt
 * point. It is serialized as XML attributes or as a single space-separated text line. ToString and
 * FromString use the same seven-field invariant-culture format and leave out tilt. Equality and
 * hashing use the six coordinates and ignore T; Equals also compares tilt.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows.Forms.Design;
using CaldaRel.Geometry;
using System.Globalization;


namespace CaldaRel
{
  [Serializable]
  [DebuggerDisplay("KeyFrame( LX={LX}, LY={LY}, LZ={LZ}, T={T} )")]
  public class KeyFrame : ICloneable
  {
    [XmlAttribute] public double X { get; set; }
    [XmlAttribute] public double Y { get; set; }
    [XmlAttribute] public double Z { get; set; }
    [XmlAttribute] public double LX { get; set; }
    [XmlAttribute] public double LY { get; set; }
    [XmlAttribute] public double LZ { get; set; }
    [XmlAttribute] public double T { get; set; }
    [XmlElement("tilt")]
    [DataMember(IsRequired = false)]
    public VdcPoint3D tilt { get; set; }

    public void FromString(string line)
    {
      // Splits on single spaces, so two spaces in a row give an empty field that fails to parse.
      // The line needs at least seven fields.
      string[] items = line.Split(" ".ToCharArray());
      // The first six fields must parse in the invariant culture or an exception is thrown.
      X = double.Parse(items[0], NumberFormatInfo.InvariantInfo);
      Y = double.Parse(items[1], NumberFormatInfo.InvariantInfo);
      Z = double.Parse(items[2], NumberFormatInfo.InvariantInfo);
      LX = double.Parse(items[3], NumberFormatInfo.InvariantInfo);
      LY = double.Parse(items[4], NumberFormatInfo.InvariantInfo);
      LZ = double.Parse(items[5], NumberFormatInfo.InvariantInfo);
      double result;
      // Only T is lenient: an unparsable seventh field gives 0 instead of an exception.
      if(double.TryParse(items[6], NumberStyles.Any, NumberFormatInfo.InvariantInfo, out result))
      {
        T = result;
      }
      else
      {
        T = 0;
      }
    }

    public override string ToString()
    {
      return X.ToString(NumberFormatInfo.InvariantInfo) + " "
        + Y.ToString(NumberFormatInfo.InvariantInfo) + " "
        + Z.ToString(NumberFormatInfo.InvariantInfo) + " "
        + LX.ToString(NumberFormatInfo.InvariantInfo) + " "
        + LY.ToString(NumberFormatInfo.InvariantInfo) + " "
        + LZ.ToString(NumberFormatInfo.InvariantInfo) + " "
        + T.ToString(NumberFormatInfo.InvariantInfo);
    }

    public object Clone()
    {
      // tilt is assigned by reference, so the clone shares the same point object.
      return new KeyFrame() { LX = LX, LY = LY, LZ = LZ, X = X, Y = Y, Z = Z, T = T, tilt = tilt };
    }

    public override bool Equals(object obj)
    {
      KeyFrame kf = obj as KeyFrame;
      if (kf == null) return false;
      // T is not compared, so frames that differ only in time are equal.
      if(
        kf.X != X ||
        kf.Y != Y ||
        kf.Z != Z ||
        kf.LX != LX ||
        kf.LY != LY ||
        kf.LZ != LZ
        )return false;
      // object.Equals treats two null tilts as equal and otherwise calls tilt's Equals.
      if(!object.Equals(kf.tilt, tilt)) return false;
      return true;
    }

    public override int GetHashCode()
    {
      // Uses the same six coordinates as Equals, so equal frames hash alike; T and tilt are
      // excluded.
      return (
        3 * X.GetHashCode() + 
        5 * Y.GetHashCode() + 
        7 * Z.GetHashCode() + 
        11 * LX.GetHashCode() + 
        13 * LY.GetHashCode() + 
        17 * LZ.GetHashCode()
        );
    }
  }
}
