/*
 * Defines the XML-serializable library model. A base item carries its type, names in several
 * languages, description, colour, handler name, icons and child items. Subclasses add material,
 * sketch, building and road data. Fields marked XmlIgnore hold runtime ids that are not written
 * out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace CaldaRel.Library
{
  /// <summary>
  /// Each size has base64 image text and a file path. GetImage uses the text whenever it is
  /// non-empty.
  /// </summary>
  public class LibraryIcons
  {
    public string SmallIconImage = "";
    public string SmallIconFile = "";
    public string BigIconImage = "";
    public string BigIconFile = "";
  }

  public class LibrarySettingsBase
  {
    public string ItemId;
    public string SettingsType = "";
    public string SettingsName = "";
    public string SettingsNameFi = "";
    public string SettingsNameEn = "";
    public string SettingsDescription = "";
    public string DisplayColor = "";
    public string InvokeHandler = "";
    [XmlIgnore]
    public List<IntPtr> ExternalIds3d = new List<IntPtr>();
    public List<LibrarySettingsBase> ChildItems = new List<LibrarySettingsBase>();
    public LibraryIcons ItemIcons = new LibraryIcons();

    public LibrarySettingsBase()
    { }

    public LibrarySettingsBase(string type)
    {
      SettingsType = type;
    }

    /// <summary>
    /// The static culture chooses the name. "fi-FI" gives the Finnish name, an empty culture gives
    /// the English name, and any other culture gives SettingsName. If the chosen name is empty,
    /// SettingsType is returned. For example, a material list with an empty culture and no English
    /// name shows "LibraryMaterials".
    /// </summary>
    public string SettingsNameLocal
    {
      get
      {
        switch (VdcProgramSettings.Culture)
        {
          case "fi-FI":
            if (!string.IsNullOrEmpty(SettingsNameFi))
              return SettingsNameFi;
            break;
          case "":
            if (!string.IsNullOrEmpty(SettingsNameEn))
              return SettingsNameEn;
            break;
          default:
            if (!string.IsNullOrEmpty(SettingsName))
              return SettingsName;
            break;
        }
        return SettingsType;
      }
    }

    /// <summary>
    /// Spaces are removed and hyphens become underscores, so "Main road-A" becomes "Mainroad_A".
    /// </summary>
    public string GetShortName()
    {
      return SettingsNameLocal.Replace(" ", "").Replace("-", "_");
    }
  }

  public class LibraryMaterial : LibrarySettingsBase
  {
    public Color Ambient;
    public Color Color;
    public Color Diffuse;
    public Color Emission;
    public Color Specular;
    public float PhysicsFriction;
    public float PhysicsRestitution;
    public bool Reflective;
    public float Shininess;
    public double defaultWidth;
    public double defaultHeight;
    public string Texture;
    public float Transparency;

    [XmlIgnore]
    public int ExternalId3d = -1;

    [XmlIgnore]
    public int ExternalId2d = -1;
  }

  public class LibrarySettingsSketch : LibrarySettingsBase
  {
    public double CostPerUnit;
    public string LitteraId = "";
  }

  public class LibrarySettingsBuilding : LibrarySettingsSketch
  {
    public string RoofMaterial;
    public string WallMaterial;
    public int FloorCount;
    public double BuildingLength;
    public double BuildingWidth;
    public double FloorHeight;
    public double BaseHeight;
    public double BuildingHeight;
    public double TextureWidth;
    public double YardWidth;

    public LibrarySettingsBuilding()
    {
      // The constructor sets the type, so lookups by "LibrarySettingsBuilding" find these items
      // without the XML having to state it.
      SettingsType = "LibrarySettingsBuilding";
    }
  }

  public class RoadSegment
  {
    public double SegmentWidth;
    public double SegmentY1;
    public double SegmentY2;
    public string SegmentMaterial;
    public bool UseTextureCoordinates;
    public string Name = "";
    public string LitteraId = "";
  }

  public class LibrarySettingsRoad : LibrarySettingsSketch
  {
    public double RoadCalcPrecision;
    public double RoadFinalPrecision;
    public string SlopeMaterial;
    public string FillMaterial;
    public List<RoadSegment> RoadSegments = new List<RoadSegment>();
    public string VerticalRadiusList = "";
    public string HorizontalRadiusList = "";
    /// <summary>
    /// Defaults to 1 when the XML does not give a value.
    /// </summary>
    public double MaxInclination = 1d;

    public LibrarySettingsRoad()
    {
      SettingsType = "LibrarySettingsRoad";
    }

    /// <summary>
    /// Adds up the widths of the segments, so segments of 3.5, 3.5 and 1.0 give 8.0. An empty list
    /// gives 0.
    /// </summary>
    public double GetTotalWidth()
    {
      double totalWidth = 0d;
      foreach (RoadSegment segment in RoadSegments)
        totalWidth += segment.SegmentWidth;
      return totalWidth;
    }
  }
}
