/*
 * Stores a list of 3D points and converts it to and from project XML through IVdcObject.
 * Serialization appends a new element carrying the list's assembly-qualified type. It then writes
 * either just a TargetObjectID reference for a list the Serializer already tracks, or an ID plus
 * one Point child per point with x, y and z attributes. Deserialization builds and returns a new
 * list from the child elements instead of filling this one. The lifecycle hooks do nothing.
 */
namespace CaldaRel.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.ComponentModel;

    public class VdcPoint3DList : List<VdcPoint3D>, IVdcObject
    {
        #region IVdcObject Members

        public void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, System.ComponentModel.AttributeCollection attributes, System.IO.FileInfo projectFileInfo)
        {
            XmlElement newroot = parentelement.OwnerDocument.CreateElement(newelementname);
            newroot.SetAttribute("Type", this.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(newroot);

            // Reference mode writes no points. An untracked list produces an element with only its
            // Type attribute.
            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(this))
                {
                    newroot.SetAttribute("TargetObjectID", serializer.GetRefObjectIndex(this).ToString());
                }
            }
            else
            {
                // This index matches the TargetObjectID that reference elements for this list
                // carry.
                newroot.SetAttribute("ID", serializer.GetRefObjectIndex(this).ToString());

                foreach (VdcPoint3D vertex in this)
                {
                    XmlElement vertexelement = parentelement.OwnerDocument.CreateElement("Point");
                    // Invariant culture keeps the decimal separator stable across locales, so the
                    // double.Parse calls in XmlDeSerialize read the values back.
                    vertexelement.SetAttribute("x", vertex.x.ToString(CultureInfo.InvariantCulture));
                    vertexelement.SetAttribute("y", vertex.y.ToString(CultureInfo.InvariantCulture));
                    vertexelement.SetAttribute("z", vertex.z.ToString(CultureInfo.InvariantCulture));
                    newroot.AppendChild(vertexelement);
                }
            }
        }

        /// <summary>
        /// The result is a fresh list; this instance is not modified, and the ID attribute is
        /// ignored.
        /// </summary>
        public IVdcObject XmlDeSerialize(XmlElement xmlelement, Serializer serializer, System.ComponentModel.AttributeCollection attributes, System.IO.FileInfo projectFileInfo)
        {
            VdcPoint3DList storedlist = new VdcPoint3DList();
            // Each child node is cast to XmlElement, so a non-element child throws
            // InvalidCastException. A missing x, y or z attribute throws, and so does a malformed
            // number. An element without children gives an empty list.
            foreach (XmlElement vertex in xmlelement.ChildNodes)
            {
                VdcPoint3D newpoint = new VdcPoint3D();
                newpoint.x = double.Parse(vertex.Attributes["x"].Value, CultureInfo.InvariantCulture);
                newpoint.y = double.Parse(vertex.Attributes["y"].Value, CultureInfo.InvariantCulture);
                newpoint.z = double.Parse(vertex.Attributes["z"].Value, CultureInfo.InvariantCulture);
                storedlist.Add(newpoint);
            }

            return storedlist;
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
