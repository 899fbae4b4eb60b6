// Stands in for VdcModuleVm.VmMainViewModel of the 3D module, which VdcProject calls by name around
// saving and loading a project: the view's camera goes to and comes from the project's
// CameraPosition node (VdcProject.VmXmlConf), in KeyFrame text form.
using System.Xml;
using CaldaRel;
using VidLibManaged;

namespace VdcModuleVm
{
    public class VmMainViewModel
    {
        public static void SaveCameraPosition()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("CameraPosition");
            node.InnerText = View3dExt.GetCameraPosition().ToString();
            doc.AppendChild(node);
            VdcProject.Instance.VmXmlConf = doc;
        }

        /// <summary>
        /// A project without a CameraPosition node leaves the camera where it is.
        /// </summary>
        public static void RestoreCameraPosition()
        {
            XmlDocument doc = VdcProject.Instance.VmXmlConf as XmlDocument;
            if (doc == null || doc.DocumentElement == null || doc.DocumentElement.Name != "CameraPosition")
                return;
            KeyFrame kf = new KeyFrame();
            kf.FromString(doc.DocumentElement.InnerText);
            View3dExt.SetCameraPosition(kf, true, false);
        }
    }
}
