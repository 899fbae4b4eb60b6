// Stands in for VidLibManaged.ViewpointExt of the 3D module VdcModuleVm, which Viewpoint calls by
// name: a viewpoint puts its camera, clip planes and object visibilities into the view, and takes
// them from it. Nothing is rendered, so the screenshots it takes are blank placeholders.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CaldaRel;
using CaldaRel.Topics;
using VdcObjects;

namespace VidLibManaged
{
    public static class ViewpointExt
    {
        public static void ActivateViewpoint(Viewpoint viewpoint, bool bSetCameraPosition, bool bSetGroupVisibilities, bool bUpdateView)
        {
            if (bSetCameraPosition && viewpoint.Camera != null)
            {
                View3dExt.SetClipPlaneString(viewpoint.ClipPlanes);
                View3dExt.SetCameraPosition(viewpoint.Camera, bUpdateView, false);
            }
            if (bSetGroupVisibilities)
                View3dExt.SetCurrentViewObjectVisibilities(viewpoint.ObjectVisibilities);
        }

        /// <summary>
        /// Saving the view takes the camera, the clip planes and a screenshot, and with
        /// bSaveHighQualitySnapshoot also a screenshot file "&lt;viewpoint id&gt;.png" in the
        /// project's Cache folder.
        /// </summary>
        public static bool UpdateViewpoint(Viewpoint viewpoint, bool bSaveView, bool bSaveHighQualitySnapshoot, bool bSaveGroupStates)
        {
            if (bSaveView)
            {
                viewpoint.Camera = View3dExt.GetCameraPosition();
                viewpoint.ClipPlanes = View3dExt.GetClipPlaneString();
                viewpoint.Screenshot = BlankScreenshot();
                viewpoint.ScreenShotTimeTick = DateTime.Now.Ticks;
                if (bSaveHighQualitySnapshoot)
                {
                    string name = viewpoint.Id + ".png";
                    using (Bitmap hq = BlankScreenshot())
                    using (Stream file = VdcProject.projectfs.Open(Helpers.GetCacheFile(VdcProject.Instance.ProjectFileName, name), FileMode.Create, FileAccess.Write))
                    {
                        hq.Save(file, ImageFormat.Png);
                    }
                    viewpoint.HighQualityScreenshot = new VdcImportTopicScreenshot() { Filename = name };
                }
            }
            if (bSaveGroupStates)
                viewpoint.ObjectVisibilities = new ObservableBindingList<ObjectVisibility>(View3dExt.GetCurrentViewObjectVisibilities());
            return true;
        }

        private static Bitmap BlankScreenshot()
        {
            Bitmap bmp = new Bitmap(160, 120);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
            }
            return bmp;
        }
    }
}
