/*
 * Stores a list of planes and converts it to and from project XML through the IVdcObject contract.
 * XmlSerialize appends a new element tagged with the list's assembly-qualified type. It then
 * writes either only a TargetObjectID reference to a list the Serializer already tracks, or an ID
 * followed by one Plane child per plane holding its origin and normal coordinates. XmlDeSerialize
 * reads the full form back into a new list that it returns; it does not fill the current instance.
 * The load, save and store hooks do nothing.
 */
namespace CaldaRel.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.ComponentModel;

    public class VdcPlane3DList : List<VdcPlane3D>, IVdcObject
    {
        #region IVdcObject Members

        public void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, System.ComponentModel.AttributeCollection attributes, System.IO.FileInfo projectFileInfo)
        {
            XmlElement newroot = parentelement.OwnerDocument.CreateElement(newelementname);
            newroot.SetAttribute("Type", this.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(newroot);

            // In reference mode no plane data is written. If the serializer does not track this
            // list, the element carries only its Type attribute.
            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(this))
                {
                    newroot.SetAttribute("TargetObjectID", serializer.GetRefObjectIndex(this).ToString());
                }
            }
            else
            {
                // This uses the same serializer index that the reference form writes as
                // TargetObjectID, so the two forms can be matched.
                newroot.SetAttribute("ID", serializer.GetRefObjectIndex(this).ToString());

                foreach (VdcPlane3D plane in this)
                {
                    XmlElement xmlPlane = parentelement.OwnerDocument.CreateElement("Plane");
                    // Invariant culture keeps a dot as the decimal separator, so values read back
                    // the same on any locale. Origin and Normal must be non-null here.
                    xmlPlane.SetAttribute("x", plane.Origin.x.ToString(CultureInfo.InvariantCulture));
                    xmlPlane.SetAttribute("y", plane.Origin.y.ToString(CultureInfo.InvariantCulture));
                    xmlPlane.SetAttribute("z", plane.Origin.z.ToString(CultureInfo.InvariantCulture));
                    xmlPlane.SetAttribute("nx", plane.Normal.x.ToString(CultureInfo.InvariantCulture));
                    xmlPlane.SetAttribute("ny", plane.Normal.y.ToString(CultureInfo.InvariantCulture));
                    xmlPlane.SetAttribute("nz", plane.Normal.z.ToString(CultureInfo.InvariantCulture));
                    newroot.AppendChild(xmlPlane);
                }
            }
        }

        /// <summary>
        /// Returns a new list and leaves this instance unchanged, so the caller must use the return
        /// value. The ID attribute is not read.
        /// </summary>
        public IVdcObject XmlDeSerialize(XmlElement xmlelement, Serializer serializer, System.ComponentModel.AttributeCollection attributes, System.IO.FileInfo projectFileInfo)
        {
            VdcPlane3DList storedplanelist = new VdcPlane3DList();
            // Each child node is cast to XmlElement, so a comment or text child throws
            // InvalidCastException. A missing attribute throws on .Value, and a malformed number
            // throws FormatException. A reference-only element has no children and yields an empty
            // list.
            foreach (XmlElement plane in xmlelement.ChildNodes)
            {
                VdcPlane3D newplane = new VdcPlane3D();

                double planeX = double.Parse(plane.Attributes["x"].Value, CultureInfo.InvariantCulture);
                double planeY = double.Parse(plane.Attributes["y"].Value, CultureInfo.InvariantCulture);
                double planeZ = double.Parse(plane.Attributes["z"].Value, CultureInfo.InvariantCulture);

                newplane.Origin = new VdcPoint3D(planeX, planeY, planeZ);

                double normalX = double.Parse(plane.Attributes["nx"].Value, CultureInfo.InvariantCulture);
                double normalY = double.Parse(plane.Attributes["ny"].Value, CultureInfo.InvariantCulture);
                double normalZ = double.Parse(plane.Attributes["nz"].Value, CultureInfo.InvariantCulture);

                newplane.Normal = new VdcVector3D(normalX, normalY, normalZ);

                storedplanelist.Add(newplane);
            }

            return storedplanelist;
        }

        public void DoAtProjectLoad()
        {
            //empty
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void InvokePropertyChangedEvent(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, e);
            }
        }

        public void DoAtProjectSave()
        {
        }

        public void AddedToStore()
        {
            //empty
        }
        #endregion
    }
}
