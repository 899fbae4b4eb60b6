/*
 * Keeps the loaded library items in one shared collection that is created on first use through the
 * static Instance. Items can be looked up by type, by type and name, or by name among a parent's
 * children. Init checks that there is exactly one material list and shows an error box otherwise.
 * GetSettings passes each matching item, with its decoded icons, to a handler supplied by the
 * caller. Materials returns the material list and adds an empty one when none exists, and Append
 * uses it to merge in another collection's materials.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CaldaRel.Library
{
  public class LibraryCollection
  {
    public delegate void LibraryItemHandler(object target, int id, string actionName, string actionNameLocale, string description, string invokeHandler, Image icon, Image bigIcon, LibrarySettingsBase settings, object ribbonControl);

    #region public.properties.and.methods
    public List<string> LoadedFiles = new List<string>();
    public List<LibrarySettingsBase> LibraryItems = new List<LibrarySettingsBase>();
    public string LibraryFileName = "";

    /// <summary>
    /// The first read creates an empty collection. Assigning null makes the next read build a new,
    /// empty one.
    /// </summary>
    public static LibraryCollection Instance
    {
      get
      {
        if (_instance == null)
          _instance = new LibraryCollection();
        return _instance;
      }
      set { _instance = value; }
    }

    public void Init()
    {
      int materialListCount = 0;
      foreach (LibrarySettingsBase item in LibraryItems)
      {
        if (item.SettingsType == "LibraryMaterials")
          materialListCount++;
      }

      // This check and the count check below cannot both fire. A missing list gives a count of 0.
      // When there are several lists, the GetItem lookups only ever see the first.
      if (GetItem("LibraryMaterials") == null)
        MessageBox.Show("Error: sketch library is missing materials.");

      if (materialListCount > 1)
        MessageBox.Show("Error: sketch library has too many material lists: " + materialListCount);
    }

    /// <summary>
    /// Scans in list order and returns the first item with exactly that SettingsType, or null when
    /// none matches.
    /// </summary>
    public LibrarySettingsBase GetItem(string libraryItemType)
    {
      foreach (LibrarySettingsBase item in LibraryItems)
      {
        if (item.SettingsType == libraryItemType)
          return item;
      }
      return null;
    }

    /// <summary>
    /// Only the parent's direct children are searched, not their children.
    /// </summary>
    public LibrarySettingsBase GetItem(LibrarySettingsBase parent, string name)
    {
      if (parent == null)
        return null;
      foreach (LibrarySettingsBase item in parent.ChildItems)
      {
        if (item.SettingsName == name)
          return item;
      }
      return null;
    }

    public LibrarySettingsBase GetItem(string type, string name)
    {
      foreach (LibrarySettingsBase item in LibraryItems)
      {
        if (item.SettingsType == type && item.SettingsName == name)
          return item;
      }
      return null;
    }

    public int GetMaterialId(string name)
    {
      // A missing material list makes the outer GetItem return null, and so the inner one, which
      // gives 0.
      LibraryMaterial material = GetItem(GetItem("LibraryMaterials"), name) as LibraryMaterial;
      if (material == null)
        return 0;
      return material.ExternalId3d;
    }

    public void GetSettings(string libraryItemType, LibraryItemHandler itemHandler, int startId, object userData, object ribbonControl)
    {
      int index = 0;
      foreach (LibrarySettingsBase item in LibraryItems)
      {
        // An item matches on its type or on its name. With startId 100 and three matches, the
        // handler receives ids 100, 101 and 102.
        if (item.SettingsType == libraryItemType || item.SettingsName == libraryItemType)
        {
          itemHandler(userData, startId + index++, item.SettingsName, item.SettingsNameLocal, item.SettingsDescription, item.InvokeHandler,
            GetImage(item.ItemIcons.SmallIconFile, item.ItemIcons.SmallIconImage),
            GetImage(item.ItemIcons.BigIconFile, item.ItemIcons.BigIconImage),
            item, ribbonControl);
        }
      }
    }

    /// <summary>
    /// Embedded base64 text takes precedence over the file. Carriage returns, line feeds and spaces
    /// are removed before decoding. With no text and no file, the result is null. Any failure shows
    /// its message and is then rethrown.
    /// </summary>
    public static Image GetImage(string path, string image)
    {
      Bitmap bitmap = null;
      try
      {
        if (image != "")
        {
          bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image.Replace("\r", "").Replace("\n", "").Replace(" ", ""))));
          return bitmap;
        }

        // With no embedded image the icon file is loaded when it exists; a missing icon folder
        // is created.
        if (File.Exists(path))
          bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        if (path != "" && !Directory.Exists(Path.GetDirectoryName(path)))
          Directory.CreateDirectory(Path.GetDirectoryName(path));
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        throw;
      }
      return bitmap;
    }

    public LibrarySettingsBase Materials
    {
      get
      {
        // Reading this property has a side effect: a missing list is created and added, so a later
        // GetItem("LibraryMaterials") finds it.
        LibrarySettingsBase materials = GetItem("LibraryMaterials");
        if (materials == null)
        {
          materials = new LibrarySettingsBase("LibraryMaterials");
          LibraryItems.Add(materials);
        }
        return materials;
      }
    }

    public void Append(LibraryCollection lib)
    {
      // The other collection's materials are added by reference, with no duplicate check. Reading
      // lib.Materials can also add an empty list to lib.
      Materials.ChildItems.AddRange(lib.Materials.ChildItems);
    }
    #endregion

    #region private.properties.and.methods
    private static LibraryCollection _instance;
    #endregion
  }
}
