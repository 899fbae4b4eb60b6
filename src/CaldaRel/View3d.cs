/*
 * Static wrapper over the 3D view in another module. Each call names its target type and method as
 * strings and goes through ManagedCppSync or a cached ClassCaller, and results are cast back.
 * SwitchAndSaveView switches to a topic or viewpoint. It either keeps the current object
 * visibilities, or keeps the camera and clip planes.
 */
using System;
using System.Collections.Generic;
using CaldaRel.Topics;

namespace CaldaRel
{
  public class View3d
  {
    #region public.properties.and.methods
    public static KeyFrame GetCameraPosition()
    {
      // The target type and method are given as strings, so they are resolved only at run time.
      return (KeyFrame)ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "GetCameraPosition", new object[0]);
    }

    public static void SetCameraPosition(KeyFrame keyframe, bool updateview, bool bImmidiateUpdate = false)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "SetCameraPosition", new object[] { keyframe, updateview, bImmidiateUpdate });
    }

    public static List<ObjectVisibility> GetCurrentViewObjectVisibilities()
    {
      return (List<ObjectVisibility>)ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "GetCurrentViewObjectVisibilities", new object[0]);
    }

    public static void SetCurrentViewObjectVisibilities(ICollection<ObjectVisibility> list)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "SetCurrentViewObjectVisibilities", new object[] { list });
    }

    public static void UpdateView(int flags = 0)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "UpdateView", new object[] { flags });
    }

    public static void SetClipPlaneString(string clipplanes)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "SetClipPlaneString", new object[] { clipplanes });
    }

    public static string GetClipPlaneString()
    {
      return (string)ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "GetClipPlaneString", new object[0]);
    }

    /// <summary>
    /// Passes true for bUseHqSnapshot, which only matters when the target is a Viewpoint.
    /// </summary>
    public static void SwitchAndSaveView(Topic topic, bool bSaveView)
    {
      SwitchAndSaveView(topic, bSaveView, true);
    }

    /// <summary>
    /// With bSaveView true, the object visibilities are saved before the switch and restored after
    /// it. With false, the camera and clip planes are saved and restored instead. The same flag,
    /// and its negation, are passed to the activate and update calls.
    /// </summary>
    public static void SwitchAndSaveView(object topicOrViewpoint, bool bSaveView, bool bUseHqSnapshot)
    {
      KeyFrame cameraPosition = null;
      List<ObjectVisibility> visibilities = null;
      string clipPlanes = "";

      if (bSaveView)
      {
        visibilities = GetCurrentViewObjectVisibilities();
      }
      else
      {
        cameraPosition = GetCameraPosition();
        clipPlanes = GetClipPlaneString();
      }

      if (topicOrViewpoint is Topic)
      {
        Topic topic = topicOrViewpoint as Topic;
        topic.ActivateMainViewpoint(!bSaveView, bSaveView, false);
        topic.UpdateViewpoint(true, !bSaveView);
      }
      else
      {
        // Any argument that is not a Topic is expected to be a Viewpoint.
        Viewpoint viewpoint = topicOrViewpoint as Viewpoint;
        viewpoint.ActivateViewpoint(!bSaveView, bSaveView, false);
        viewpoint.UpdateViewpoint(true, bUseHqSnapshot, !bSaveView);
      }

      if (bSaveView)
      {
        SetCurrentViewObjectVisibilities(visibilities);
        return;
      }
      // Clip planes are restored before the camera, and the camera call asks for a view update.
      SetClipPlaneString(clipPlanes);
      SetCameraPosition(cameraPosition, true, false);
    }

    public static bool IsModelEmpty()
    {
      // These two calls use InvokeFunction with a fully qualified path, not the type-and-method
      // form used above.
      return (bool)ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.IsModelEmpty", new object[0]);
    }

    public static void ClearWorldOrigin()
    {
      ManagedCppSync.InvokeFunction("vm-viewer.VidLibManaged.VMFile.ClearWorldOrigin", new object[0]);
    }

    /// <summary>
    /// The callback receives the result as a string.
    /// </summary>
    public static void SelectArea(Action<string> funcAreaSelected)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "SelectArea", new object[] { funcAreaSelected });
    }

    public static void PickPoint(Action<string> funcPointPicked)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "PickPoint", new object[] { funcPointPicked });
    }

    public static void SwitchParentChildWindows(bool bParentActive, object parent, object childDlg)
    {
      ManagedCppSync.VdcModuleVm_StaticInvoke("VidLibManaged.View3dExt", "SwitchParentChildWindows", new object[] { bParentActive, parent, childDlg });
    }

    public static bool exportFile(string filename, List<string> exportParameters, ref string error)
    {
      // The error string is passed by ref through DoCall, so the called method can fill it in.
      return (bool)getView3dExt().DoCall<string, List<string>, string>("!exportFile", filename, exportParameters, ref error);
    }

    public static string getWorldOriginAsText()
    {
      return (string)getView3dExt().DoCall("!getWorldOriginAsText");
    }
    #endregion

    #region private.properties.and.methods
    /// <summary>
    /// The ClassCaller is created on first use and reused for every later call.
    /// </summary>
    private static ClassCaller getView3dExt()
    {
      if (view3dext == null)
        view3dext = new ClassCaller("VdcModuleVm", "VidLibManaged.View3dExt", true);
      return view3dext;
    }

    private static ClassCaller view3dext;
    #endregion
  }
}
