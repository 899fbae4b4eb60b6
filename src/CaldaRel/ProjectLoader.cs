/*
 * Loads and saves project XML documents, read either from a plain file or from a .vmpx document
 * inside a package opened through VdcProject.projectfs. GetStoreFromFile opens the stream and
 * keeps it in VdcProject.ProjectFileStream. It then checks the root version, applies the embedded
 * view configuration, fills the shared project-info objects and deserializes the store.
 * LoadPhaseOne adds an optional import-selection step. LoadPhaseTwo then merges the loaded objects
 * under the current project's imported node and runs their load hooks. Save writes the same
 * sections back under a root element carrying the version number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CaldaRel;
using ZenraFen;
using FSUtilsNS;

namespace CaldaRel
{
  internal static class ProjectLoader
  {
    internal static bool GetStoreFromFile(ref string Filename, Serializer Serializer, out string errormessage, out VdcStore vdcStore_out)
    {
      bool isInVmpx = false;
      errormessage = "";
      vdcStore_out = null;

      // Any project stream from an earlier load or save is closed first; the new one is stored
      // only after opening succeeds.
      if (VdcProject.ProjectFileStream != null)
      {
        VdcProject.ProjectFileStream.Close();
        VdcProject.ProjectFileStream = null;
      }

      Stream projectFS = null;
      try
      {
        VdcProject.projectfs.Close(false);

        // A package extension switches projectfs to work inside the package, and the first .vmpx
        // at its root is taken as the project document.
        isInVmpx = ZipFolder.IsZipExtension(Filename);
        if (isInVmpx)
        {
          VdcProject.projectfs.InitFromPath(Filename, FileMode.Open, FileAccess.ReadWrite, true);
          var vmpxfiles = VdcProject.projectfs.GetFileList("", "*.vmpx", "");
          if (vmpxfiles.Length == 0)
          {
            errormessage = "File '" + Filename + "' does not contain project - broken package ?";
            return false;
          }

          var vmpxpath = Filename + @"\" + vmpxfiles[0];

          projectFS = VdcProject.projectfs.Open(vmpxpath, FileMode.Open, FileAccess.Read);
          // Filename is passed by ref so the caller sees the inner path. For package P whose root
          // holds m.vmpx, Filename becomes P\m.vmpx, and that path is also used for the local
          // configuration file and projectFileInfo.
          Filename = vmpxpath;
        }
        else
        {
          projectFS = VdcProject.projectfs.Open(Filename, FileMode.Open, FileAccess.Read);
        }
      }
      catch (Exception e)
      {
        errormessage = e.Message;
        return false;
      }

      if (VdcProject.ProjectFileStream != null)
      {
        VdcProject.ProjectFileStream.Close();
        VdcProject.ProjectFileStream = null;
      }

      // The stream stays open after loading; the next load or Save closes it.
      VdcProject.ProjectFileStream = projectFS;

      XmlDocument xmlDoc = new XmlDocument();
      // With no resolver, the document does not fetch external resources it references.
      xmlDoc.XmlResolver = null;
      xmlDoc.Load(VdcProject.ProjectFileStream);
      if (xmlDoc==null)
      {
        errormessage = "Invalid VMPX document";
        return false;
      }

      if (xmlDoc.DocumentElement == null)
      {
        errormessage = "Invalid VMPX DocumentElement";
        return false;
      }

      // GetAttribute returns an empty string for a missing attribute, which the empty-version
      // branch below handles.
      var vmpxVersionAttribute = xmlDoc.DocumentElement.GetAttribute("version");
      if (vmpxVersionAttribute == null)
      {
        errormessage = "VMPX version attribute was not set.";
        return false;
      }
      var vmpxVersionString = vmpxVersionAttribute as string;
      if (vmpxVersionString == null)
      {
        errormessage = "VMPX version attribute was not a valid string";
        return false;
      }
      // A missing version asks the user before continuing; "1" is accepted and any other value is
      // rejected.
      if (vmpxVersionString == "")
      {
        if (MessageBox.Show("VMPX file version is older or missing.\rDo you want to continue?", "", MessageBoxButtons.YesNo) == DialogResult.No)
        {
          errormessage = "VMPX file version is missing";
          return false;
        }
      }
      else if (vmpxVersionString != "1")
      {
        errormessage = "VMPX file version not supported";
        return false;
      }


      FileInfo projectFileInfo = new FileInfo(Filename);
      if (projectFileInfo == null)
      {
        MessageBox.Show("Unable to load from " + Filename + ". The directory does not exist.");
        return false;
      }

      // The local configuration file is loaded first, so a Configuration3dView element stored in
      // the project is applied over it below.
      Configuration3dView.configuration.LoadLocalProjectConfigurationFile(Filename);
      Configuration3dView.configuration.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
      Configuration3dView.configuration.projectTexturePaths.Clear();

      foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
      {
        if (node.Name == "Configuration3dView")
        {
          Configuration3dView.configuration.ApplyConfiguration((Configuration3dView)GenericsSerializer.LoadXmlNode(node, typeof(Configuration3dView), null));
        }
      }

      // The material manager is used only for packaged projects.
      Configuration3dView.configuration.bUseMaterialManager = isInVmpx;
      Configuration3dView.configuration.GetSet(false, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
      Configuration3dView.configuration.ReloadRenderWindowIfNeeded();
      Configuration3dView.configuration.GetSet(false, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);

      VdcProject.Instance.isVmpzLoaded.Value = isInVmpx;

      // Load collaboration_2015 info:
      // We may not want to do this here, but since we need to check if we open a
      // type of file that requires collaboration_2015, we have to load it in order
      // to check it...
      MagnetEnterpriseProjectInfo.CurrentProjectInfo = null;
      // These are reset so nothing from a previously open project survives if deserialization
      // fails.
      VdcProject.Instance.TopicFormat = null;

      // Exceptions here are not caught and leave this method, but the finally block still
      // guarantees a non-null CollaborationProjectInfo.
      try
      {
        CollaborationProjectInfo.CurrentProjectInfo = GenericsSerializer.Deserialize<CollaborationProjectInfo>(xmlDoc.DocumentElement);
        MagnetEnterpriseProjectInfo.CurrentProjectInfo = GenericsSerializer.Deserialize<MagnetEnterpriseProjectInfo>(xmlDoc.DocumentElement);
        VdcProject.Instance.TopicFormat = GenericsSerializer.Deserialize<TopicFormatNS.TopicFormat>(xmlDoc.DocumentElement);
        VdcProject.Instance.MagnetLiveProjectInfo = GenericsSerializer.Deserialize<CaldaRel.MagnetLive.MagnetLiveProjectInfo>(xmlDoc.DocumentElement);

        // The three inspection sections are read only in inspection tool mode, and Save writes
        // them only in that mode.
        if(DevelopmentSpeedUpHelpers.IsInspectionToolMode())
        {
          VdcProject.Instance.InspectionTemplate = GenericsSerializer.Deserialize<CaldaRel.InspectionTool.InspectionTemplates.InspectionTemplate>(xmlDoc.DocumentElement);
          VdcProject.Instance.GeoReferencedImagesStorage = GenericsSerializer.Deserialize<CaldaRel.InspectionTool.GeoReferencedImagesStorage>(xmlDoc.DocumentElement);
          VdcProject.Instance.InspectionFindingsStorage = GenericsSerializer.Deserialize<CaldaRel.InspectionTool.InspectionFindingsStorage>(xmlDoc.DocumentElement);
        }
      }
      finally
      {
        if (CollaborationProjectInfo.CurrentProjectInfo == null)
          CollaborationProjectInfo.CurrentProjectInfo = new CollaborationProjectInfo();
      }

      // Plain files are always editable; a package is read-only when
      // ZipFolder.bSimplePasswordProtectAllFiles is set.
      if (!isInVmpx)
      {
        VdcProject.Instance.isProjectEditable.Value = true;
      }
      else
      {
        VdcProject.Instance.isProjectEditable.Value = !ZipFolder.bSimplePasswordProtectAllFiles;
      }

      object store = Serializer.DeSerialize(xmlDoc.DocumentElement, projectFileInfo);

      if (store == null)
      {
        errormessage = "VMPX file serialization produced nothing.";
        return false;
      }

      VdcProject.Instance.VmXmlConf = null;
      XmlDocument camerapositions = null;
      // Only the first CameraPosition element is copied into its own document and kept as
      // VmXmlConf; any later ones are dropped, and Save writes back only what VmXmlConf holds.
      foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
      {
        string nodeName = node.Name;
        if (nodeName == "CameraPosition" && camerapositions == null)
        {
          VdcProject.Instance.VmXmlConf = camerapositions = new XmlDocument();
          camerapositions.AppendChild(camerapositions.ImportNode(node, true));
        }
      }

      // The cast throws if the serializer produced something other than a VdcStore.
      vdcStore_out = (VdcStore)store;

      return true;
    }


    internal static bool LoadPhaseOne(
      ref string Filename, 
      Serializer Serializer, out string errormessage, 
      dgSelector eveSelector,
      out VdcStore vdcStore,
      out List<string> lstNewImports,
      string parameterfilename)
    {
      errormessage = string.Empty;
      vdcStore = null;
      lstNewImports = null;

      // Fails with GetStoreFromFile's message, before any import handling.
      if(!GetStoreFromFile(ref Filename, Serializer, out errormessage, out vdcStore))
      {
        return false;
      }

      List<IVdcExplorable> items = vdcStore.ToList().Where(x => x is IVdcExplorable).Cast<IVdcExplorable>().ToList();

      // Without a selector, every import object is marked loaded and lstNewImports stays null.
      if (eveSelector == null)
      {
        //No importdialog. Command line for instance. 
        foreach (IVdcExplorable item in items)
          if (item is VdcImportBaseObject)
            (item as VdcImportBaseObject).Loaded = true;
      }
      else
      {
        // The selector receives the store, its explorable items and parameterfilename, and returns
        // the chosen new imports; a null result aborts the load.
        lstNewImports = eveSelector(vdcStore, items, parameterfilename);

        if (lstNewImports == null)
        {
          //Error. 
          return false;
        }
      }

      return true;
    }

    internal static bool LoadPhaseTwo(
        VdcStore vdcStore,
      out string errormessage)
    {
      errormessage = "";
      try
      {
        List<IVdcExplorable> items = vdcStore.ToList().Where(x => x is IVdcExplorable).Cast<IVdcExplorable>().ToList();

        // First throws if the current project has no VdcImportedNode; the catch below turns that
        // into errormessage.
        var importnode = VdcProject.Instance.Store.First(y => y is VdcImportedNode) as VdcImportedNode;

        var lstImports = items.Where(i => i is VdcImportedNode);

        // The loaded store's last imported node gives its Id to the project's node, and every
        // loaded item parented to an imported node is moved under the project's node.
        if (lstImports.Count() > 0)
        {
          var importnodestore = lstImports.Last() as VdcImportedNode;
          importnode.Id = importnodestore.Id;
        }
        items.Where(x => x.Parent is VdcImportedNode).ToList().ForEach(x => x.Parent = importnode);

        foreach (IVdcObject vdcobject in vdcStore.ToList())
        {
          if (vdcobject == null)
          {
            continue;
          }

          // Matches the exact runtime type name, so subclasses with other names fall through to
          // DoAtProjectLoad.
          if (vdcobject.GetType().Name == "VdcImportVmModel")
          {
            VdcImportBaseObject vdcimportfile = (VdcImportBaseObject)vdcobject;
            bool? retval = VdcProject.Instance.UpdateImportFile(ref vdcimportfile, null, false, ref errormessage);
            // Import models are refreshed instead of getting DoAtProjectLoad. A false or null
            // result stops the loop and returns the message set by UpdateImportFile, leaving the
            // remaining objects unprocessed.
            if (retval.HasValue && retval.Value)
            {
              continue;
            }
            else
            {
              return false;
            }
          }

          vdcobject.DoAtProjectLoad();
        }

        return true;
      }
      catch (Exception e)
      {
        errormessage = e.Message;
        return false;
      }
    }

    internal static string Save(string Filename, Serializer Serializer, int versionumber, FileInfo projectFileInfo, bool bQuickSave)
    {
      try
      {
        if (VdcProject.ProjectFileStream != null)
        {
          VdcProject.ProjectFileStream.Close();
          VdcProject.ProjectFileStream = null;
        }

        // projectfs is put back to this reference after the document is written.
        AnyFolder cacheprojectfs = VdcProject.projectfs;


        // Every store object gets its save hook before anything is serialized.
        foreach (IVdcObject vdcobject in VdcProject.Instance.Store)
          vdcobject.DoAtProjectSave();

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");

        XmlElement xmlDocEl = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("Vdc"));
        // GetStoreFromFile accepts only "1" or an empty version, so other numbers make the file
        // unloadable by it.
        xmlDocEl.SetAttribute("version", versionumber.ToString());

        Configuration3dView conf = Configuration3dView.configuration;
        conf.GetSet(true, Configuration3dView.ConfigurationUpdateLevel.EUpdateAllParameters);
        // The configuration is written first, followed by the store, the camera positions and the
        // project-info sections.
        GenericsSerializer.SaveXmlNode(xmlDocEl, conf);

        Serializer.Serialize(xmlDoc.DocumentElement, VdcProject.Instance.Store, projectFileInfo);

        XmlDocument camerapositions = (XmlDocument)VdcProject.Instance.VmXmlConf;
        if (camerapositions != null)
        {
          foreach (XmlNode node in camerapositions.ChildNodes)
          {
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(node, true));
          }
        }

        // Save collaboration_2015 etc. info.
        XmlDocumentEx.AppendObject(xmlDoc, CollaborationProjectInfo.CurrentProjectInfo);
        // These are written even when null, whereas the inspection sections below are skipped when
        // null.
        XmlDocumentEx.AppendObject(xmlDoc, MagnetEnterpriseProjectInfo.CurrentProjectInfo);
        XmlDocumentEx.AppendObject(xmlDoc, VdcProject.Instance.TopicFormat);
        XmlDocumentEx.AppendObject(xmlDoc, VdcProject.Instance.MagnetLiveProjectInfo);

        if (DevelopmentSpeedUpHelpers.IsInspectionToolMode())
        {
          if (VdcProject.Instance.InspectionTemplate != null)
            XmlDocumentEx.AppendObject(xmlDoc, VdcProject.Instance.InspectionTemplate);
          if (VdcProject.Instance.GeoReferencedImagesStorage != null)
            XmlDocumentEx.AppendObject(xmlDoc, VdcProject.Instance.GeoReferencedImagesStorage);
          if (VdcProject.Instance.InspectionFindingsStorage != null)
            XmlDocumentEx.AppendObject(xmlDoc, VdcProject.Instance.InspectionFindingsStorage);
        }



        // The file is opened for writing, which truncates it, only once the document is complete.
        if (File.Exists(Filename) && new FileInfo(Filename).IsReadOnly)
        {
          // The read-only check happens before FileMode.Create, so the existing file is left
          // untouched.
          return "The file is read only";
        }
        
        // The new stream stays open in ProjectFileStream until the next load or save closes it.
        VdcProject.ProjectFileStream = VdcProject.projectfs.Open(Filename, FileMode.Create, FileAccess.Write);
        xmlDoc.Save(VdcProject.ProjectFileStream);
        VdcProject.projectfs = cacheprojectfs;
      }
      catch (Exception e)
      {
        // Returns the error text, or an empty string on success.
        return e.Message;
      }
      return "";
    }
  }
}
