/*
 * Converts an object graph to XML and back while keeping shared and cyclic references intact.
 * Serialize walks the graph from the root with CreateFlatList and gives every reachable reference
 * object a sequential ID. It then writes each listed object once, as a top-level Item with that
 * ID, and nested references only as typed elements carrying a TargetObjectID. DeSerialize reads
 * the Items back into flatlist, where each TargetObjectID element has left a placeholder mapped to
 * its ID in flatdict; FixObjectReferences swaps the placeholders, and deleted topics and
 * attributes are then dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CaldaRel.Topics;
using VdcObjects;

namespace CaldaRel
{
    public class Serializer
    {
        /// <summary>
        /// Starts at -1 for each Serialize, so the first pre-incremented ID is 0; DeSerialize never
        /// touches it because IDs then come from the XML.
        /// </summary>
        private int _serIDCounter;
        /// <summary>
        /// Maps an object to its ID. While writing, the keys are the real objects; while reading,
        /// they are placeholder instances created for TargetObjectID elements, and the values are
        /// the IDs those placeholders stand for. Lookups use the keys' own Equals and GetHashCode.
        /// </summary>
        private Dictionary<object, int> flatdict;
        /// <summary>
        /// Holds the objects in ID order, so flatlist[id] is the object with that ID;
        /// AddToCollections keeps this list and flatdict in step.
        /// </summary>
        private List<object> flatlist;

        public void Serialize(XmlElement element, object target, FileInfo projectFileInfo)
        {
            // All state is reset first, so IDs from an earlier call cannot leak into this
            // document; the fields are shared, so one instance cannot run two calls at the same
            // time.
            _serIDCounter = -1;
            flatdict = new Dictionary<object, int>();
            flatlist = new List<object>();

            // The root is visited first and so gets ID 0 whenever it is a serializable reference
            // object; DeSerialize relies on this by returning flatlist[0].
            CreateFlatList(target, null);

            // Writing starts only after the walk, because a nested reference can be written as a
            // TargetObjectID only once its target already has an ID.
            SerializeFlatList(element, projectFileInfo);
        }

        /// <summary>
        /// Removes topics marked for deletion from the list in place. Each one is recorded in the
        /// current project's deletedTopics at most once per Id, and is not recorded at all while
        /// the configuration is empty.
        /// </summary>
        public void RemoveDeletedTopics(IList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i] as Topic;
                if (t != null && t.IsMarkedForDeletion())
                {
                    // If this topic has already been placed in deletedTopics list it should not be added twice 
                    // (can occur in old collaborations). 
                    if(CollaborationProjectInfo.CurrentProjectInfo.deletedTopics.Where(x => x.Id == t.Id).FirstOrDefault() == null 
                        && ! CollaborationProjectInfo.CurrentProjectInfo.IsEmptyConfig()
                    )
                        CollaborationProjectInfo.CurrentProjectInfo.deletedTopics.Add(t);
                    // Stepping i back after RemoveAt keeps the element that slides into slot i
                    // from being skipped: with [A deleted, B], A is removed at i = 0, i becomes
                    // -1, and the loop's increment returns to 0 to check B.
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        public object DeSerialize(XmlElement element, FileInfo projectFileInfo)
        {
            try
            {
                // A fresh flatdict receives the placeholders that XmlDeSerialize registers for
                // each TargetObjectID it meets.
                flatdict = new Dictionary<object, int>();
                flatlist = new List<object>();

                DeSerializeFlatList(element, projectFileInfo);

                // References are resolved before anything is removed, because the IDs in flatdict
                // are positions in flatlist exactly as it was read.
                FixObjectReferences();

                // Removal happens after resolution, so shifting indices no longer matters; each
                // removal steps i back so the next element is still visited.
                for (int i = 0; i < flatlist.Count; i++)
                {
                    var attribute = flatlist[i] as TopicAttribute;
                    // Deleted is tested as a flag bit, so an attribute that also has other state
                    // bits set is still dropped.
                    if (attribute != null && (attribute.ObjectState & VdcBaseObject.ObjectStates.Deleted) != 0)
                    {
                        flatlist.RemoveAt(i);
                        i--;
                        continue;
                    }

                    var topicTypeCol = flatlist[i] as NorleniaTopicAttributeTypeCollection;
                    if (topicTypeCol != null)
                    {
                        // Members of the collection that carry the Deleted bit are removed in
                        // place, with j stepped back for the same reason as i.
                        for (int j = 0; j < topicTypeCol.Count; j++)
                        {
                            if ((topicTypeCol[j].ObjectState & VdcBaseObject.ObjectStates.Deleted) != 0)
                            {
                                topicTypeCol.RemoveAt(j);
                                j--;
                            }
                        }
                    }

                    var store = flatlist[i] as VdcStore;
                    if (store != null)
                    {
                        // A store is treated as a list of topics, and the topics marked for
                        // deletion are taken out of it.
                        RemoveDeletedTopics(store);
                    }

                    var topic = flatlist[i] as Topic;
                    // Topics marked for deletion are also removed from flatlist itself, after
                    // being recorded once per Id as in RemoveDeletedTopics.
                    if (topic != null && topic.IsMarkedForDeletion())
                    {
                        // If this topic has already been placed in deletedTopics list it should not be added twice 
                        // (can occur in old collaborations). 
                        if (CollaborationProjectInfo.CurrentProjectInfo.deletedTopics.Where(x => x.Id == topic.Id).FirstOrDefault() == null 
                            && ! CollaborationProjectInfo.CurrentProjectInfo.IsEmptyConfig())
                            CollaborationProjectInfo.CurrentProjectInfo.deletedTopics.Add(topic);
                        flatlist.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // An empty document, or one in which every object was removed, gives null.
                if (flatlist.Count == 0)
                {
                    return null;
                }

                // Index 0 holds the first Item in the document, which Serialize wrote for the
                // root.
                return flatlist[0];
            }
            catch (Exception)
            {
                // Any failure while reading or resolving yields null instead of an exception
                // reaching the caller.
                return null;
            }
        }

        /// <summary>
        /// Replaces each placeholder left by the reader with the real object at flatlist[ID]. Lists
        /// are patched slot by slot, dictionaries are rebuilt, and for any other object each
        /// descriptor property whose value is a placeholder is set to the real object. Bitmaps have
        /// nothing to patch.
        /// </summary>
        private void FixObjectReferences()
        {
            foreach (object obj in flatlist)
            {
                if (obj is IList)
                {
                    IList list = (IList)obj;
                    for (int i = 0; i < list.Count; i++)
                    {
                        object value = list[i];

                        // If debug, in config management approach, when generating managed configs, it could increase 
                        // lots of time due to lots of debug catches.
                        if (!DevelopmentSpeedUpHelpers.IsModuleTestApplication || value != null)
                            if (flatdict.ContainsKey(value))
                                list[i] = flatlist[flatdict[value]];
                    }
                }
                else if (obj is IDictionary)
                {
                    IDictionary dict = (IDictionary)obj;
                    // A new dictionary of the same runtime type collects the resolved pairs,
                    // because keys cannot be changed in place and the dictionary cannot be
                    // modified while it is being enumerated. The type therefore needs a public
                    // parameterless constructor.
                    IDictionary tmpdict = (IDictionary)Activator.CreateInstance(dict.GetType());
                    foreach (DictionaryEntry dictionaryEntry in dict)
                    {
                        object key;
                        if (flatdict.ContainsKey(dictionaryEntry.Key))
                        {
                            key = flatlist[flatdict[dictionaryEntry.Key]];
                        }
                        else
                        {
                            key = dictionaryEntry.Key;
                        }

                        object value;
                        // Null values are checked first, since flatdict is a Dictionary and
                        // rejects a null key.
                        if (dictionaryEntry.Value != null && flatdict.ContainsKey(dictionaryEntry.Value))
                        {
                            value = flatlist[flatdict[dictionaryEntry.Value]];
                        }
                        else
                        {
                            value = dictionaryEntry.Value;
                        }
                        tmpdict.Add(key, value);
                    }
                    // The original instance is refilled rather than replaced, so objects that
                    // already hold this dictionary see the resolved entries.
                    dict.Clear();
                    foreach (DictionaryEntry de in tmpdict)
                    {
                        dict.Add(de.Key, de.Value);
                    }
                    tmpdict.Clear();
                    tmpdict = null;
                }
                else if (obj is Bitmap)
                {
                }
                else
                {
                    // Properties are read through TypeDescriptor, the same view the writer used,
                    // so the names match what was written.
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);
                    foreach (PropertyDescriptor pd in properties)
                    {
                        object value = pd.GetValue(obj);
                        if (value != null)
                        {
                            // Only a value that is itself a registered placeholder is swapped;
                            // every other value stays as it was read.
                            if (flatdict.ContainsKey(value))
                            {
                                pd.SetValue(obj, flatlist[flatdict[value]]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a placeholder read from a TargetObjectID element together with the ID it
        /// stands for, so FixObjectReferences can swap it later.
        /// </summary>
        public void AddObjectToReplace(object obj, int id)
        {
            flatdict.Add(obj, id);
        }

        public bool IsInRefObjectList(object obj)
        {
            if (flatdict.ContainsKey(obj))
                return true;
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an object that was never listed, so any writer that
        /// emits an ID must pass only objects that CreateFlatList visited.
        /// </summary>
        public int GetRefObjectIndex(object obj)
        {
            return flatdict[obj];
        }

        /// <summary>
        /// Adding to both collections in one step keeps each object's ID equal to its index in
        /// flatlist.
        /// </summary>
        private void AddToCollections(object obj)
        {
            flatdict.Add(obj, GetNextSerializationID());
            flatlist.Add(obj);
        }

        #region SerializeList

        /// <summary>
        /// Every listed object becomes a top-level Item written in full form
        /// (replaceobjectwithreference false). IVdcObject types write themselves; all others go
        /// through XmlSerialize.
        /// </summary>
        private void SerializeFlatList(XmlElement element, FileInfo projectFileInfo)
        {
            foreach (object obj in flatlist)
            {
                if (obj is IVdcObject)
                {
                    ((IVdcObject)obj).XmlSerialize(element, "Item", this, false, null,
                        projectFileInfo);
                }
                else
                {
                    XmlSerialize(element, "Item", this, obj, false, null, projectFileInfo);
                }
            }
        }

        private void DeSerializeFlatList(XmlElement element, FileInfo projectFileInfo)
        {
            try
            {
                // The whole element is read as a List<object>, so its Item children come back in
                // document order and position i holds the object written with ID i.
                flatlist = (List<object>)XmlDeSerializeList(typeof(List<object>), element, this, null,
                    projectFileInfo);
            }
            catch (Exception exp)
            {
                exp.Message.ToString();
                // A null list makes the next step in DeSerialize throw, and its catch then returns
                // null.
                flatlist = null;
            }
        }

        #endregion

        /// <summary>
        /// Pre-increment: with the counter at -1 the IDs run 0, 1, 2 and so on.
        /// </summary>
        private int GetNextSerializationID()
        {
            return ++_serIDCounter;
        }

        /// <summary>
        /// Strings count as values here, so they are written inline and never shared by ID.
        /// </summary>
        private bool IsReferenceType(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType().IsValueType)
            {
                return false;
            }
            if (obj is string)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Depth-first walk that lists every reachable reference object exactly once. pd is the
        /// property in which the object was found; it is consulted only for lists and is null for
        /// the root and for collection members.
        /// </summary>
        private void CreateFlatList(object startobject, PropertyDescriptor pd)
        {
            // Null values and Type instances end the walk for this branch.
            if (startobject == null || startobject is Type)
            {
                return;
            }
            // A class marked IsSerializedClassAttribute with IsSerialized false is left out,
            // together with everything reachable only through it; XmlSerializeReferenceObject
            // checks the same attribute.
            foreach (Attribute attr in startobject.GetType().GetCustomAttributes(true))
            {
                if (attr is IsSerializedClassAttribute)
                {
                    if (!(((IsSerializedClassAttribute)attr).IsSerialized))
                    {
                        // not serialized
                        return;
                    }
                }
            }

            bool skipchildren = false;
            if (!IsReferenceType(startobject))
            {
                return;
            }

            // An object that is already listed stops the walk here. This keeps each shared object
            // to one ID and ends cycles: for A → B → A, A is listed, then B, and the walk returns
            // at the second A.
            if (flatdict.ContainsKey(startobject))
            {
                return;
            }

            // An object is listed before its children, so a parent has a lower ID than anything it
            // reaches first, and the root is 0.
            AddToCollections(startobject);

            if (startobject is IList)
            {
                skipchildren = true;
                bool serializelistasvaluetypes = false;
                // A list found in a property marked XmlSerializeListAsValueTypes true still gets
                // an ID, but its members are not walked and therefore get no IDs.
                if (pd != null)
                {
                    XmlSerializeListAsValueTypesAttribute attr
                        = (XmlSerializeListAsValueTypesAttribute)pd.Attributes[typeof(XmlSerializeListAsValueTypesAttribute)];
                    if (attr != null)
                    {
                        if (attr.SerializeListAsValueTypes)
                        {
                            serializelistasvaluetypes = true;
                        }
                    }
                }
                if (!serializelistasvaluetypes)
                {
                    foreach (object obj in ((IList)startobject))
                    {
                        CreateFlatList(obj, null);
                    }
                }
            }
            else if (startobject is IDictionary)
            {
                skipchildren = true;
                // Both keys and values are walked, since either one may be a reference object.
                foreach (DictionaryEntry de in ((IDictionary)startobject))
                {
                    CreateFlatList(de.Key, null);
                    CreateFlatList(de.Value, null);
                }
            }
            else if (startobject is Image)
            {
                // Images are not walked into; their pixels are written inline as Base64.
                skipchildren = true;
            }

            if (!skipchildren)
            {
                foreach (PropertyDescriptor propertydescriptor in
                    TypeDescriptor.GetProperties(startobject))
                {
                    bool hasignoreattributesset = HasIgnoreAttributesSet(propertydescriptor);
                    // Read-only properties are skipped, just like properties marked XmlIgnore or
                    // XmlIgnoreVdcSerializer with Ignore set.
                    if (propertydescriptor.IsReadOnly)
                    {
                        hasignoreattributesset = true;
                    }

                    if (!hasignoreattributesset)
                    {
                        object propertyvalue = propertydescriptor.GetValue(startobject);
                        if (propertyvalue is IList)
                        {
                            CreateFlatList(propertyvalue, propertydescriptor);
                        }
                        else if (propertyvalue is IDictionary)
                        {
                            CreateFlatList(propertyvalue, propertydescriptor);
                        }
                        else if (!(propertyvalue is string) && !(propertyvalue is ValueType))
                        {
                            CreateFlatList(propertyvalue, propertydescriptor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one object under parentelement and picks the form by runtime type in a fixed
        /// order: list, dictionary, image, null, enum, string or value type, then any other
        /// reference object. When replaceobjectwithreference is true, reference objects are written
        /// only as pointers to their IDs.
        /// </summary>
        public void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer,
            object objToSerialize, bool replaceobjectwithreference, AttributeCollection attributes,
            FileInfo projectFileInfo)
        {
            if (objToSerialize is IList)
            {
                XmlSerializeList(parentelement, newelementname, serializer,
                    (IList)objToSerialize, replaceobjectwithreference, projectFileInfo);
            }
            else if (objToSerialize is IDictionary)
            {
                XmlSerializeDictionary(parentelement, newelementname, serializer,
                    (IDictionary)objToSerialize, replaceobjectwithreference, projectFileInfo);
            }
            else if (objToSerialize is Image)
            {
                XmlSerializeImage(parentelement, newelementname, serializer,
                    (Image)objToSerialize, replaceobjectwithreference);
            }
            else if (objToSerialize == null)
            {
                XmlSerializeValue(parentelement, newelementname, null, null, projectFileInfo);
            }
            else if (objToSerialize is Enum)
            {
                // Enums are written as their Int32 value, so a member whose value is 2 is stored
                // as "2" with Type System.Int32, independent of member names.
                XmlSerializeValue(parentelement, newelementname, Convert.ToInt32(objToSerialize), null,
                    projectFileInfo);
            }
            else if ((objToSerialize is string) || (objToSerialize.GetType().IsValueType))
            {
                XmlSerializeValue(parentelement, newelementname, objToSerialize, null, projectFileInfo);
            }
            else
            {
                XmlSerializeReferenceObject(parentelement, newelementname, serializer,
                    objToSerialize, replaceobjectwithreference, attributes, projectFileInfo);
            }
        }

        /// <summary>
        /// In reference form, only TargetObjectID is set; in full form, the element gets its ID and
        /// the Base64 of the bytes produced by the Bitmap converter.
        /// </summary>
        private static void XmlSerializeImage(XmlElement parentelement, string newelementname,
            Serializer serializer, Image img, bool replaceobjectwithreference)
        {
            XmlElement xe = parentelement.OwnerDocument.CreateElement(newelementname);
            xe.SetAttribute("Type", img.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(xe);

            // In reference form, an object that was never listed gets an element that carries only
            // its Type attribute.
            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(img))
                {
                    xe.SetAttribute("TargetObjectID",
                        serializer.GetRefObjectIndex(img).ToString());
                }
            }
            else
            {
                xe.SetAttribute("ID", serializer.GetRefObjectIndex(img).ToString());
                xe.InnerText = GetImageAsBase64String(img);
            }
        }

        /// <summary>
        /// Writes a class instance. In reference form it writes only its Type and TargetObjectID;
        /// in full form it writes its ID and one child per descriptor property that is not ignored,
        /// named after the property. Nested collections and objects are always written in reference
        /// form, so each object's content appears only in its own top-level Item.
        /// </summary>
        public void XmlSerializeReferenceObject(XmlElement parentelement, string newelementname,
            Serializer serializer, object objToSerialize, bool replaceobjectwithreference,
            AttributeCollection attributes, FileInfo projectFileInfo)
        {
            // Instances of a class whose IsSerialized is false produce no element at all, matching
            // CreateFlatList leaving them out.
            foreach (Attribute attr in objToSerialize.GetType().GetCustomAttributes(true))
            {
                if (attr is IsSerializedClassAttribute)
                {
                    if (!(((IsSerializedClassAttribute)attr).IsSerialized))
                    {
                        // not serialized
                        return;
                    }
                }
            }
            XmlElement xe = parentelement.OwnerDocument.CreateElement(newelementname);
            xe.SetAttribute("Type", objToSerialize.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(xe);

            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(objToSerialize))
                {
                    xe.SetAttribute("TargetObjectID",
                        serializer.GetRefObjectIndex(objToSerialize).ToString());
                }
            }
            else
            {
                xe.SetAttribute("ID", serializer.GetRefObjectIndex(objToSerialize).ToString());

                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(objToSerialize);

                foreach (PropertyDescriptor pd in properties)
                {
                    // The property's attributes are passed along with the value, so
                    // XmlSerializeValue can see XmlSerializeAsRelativePathAttribute.
                    AttributeCollection attrs = pd.Attributes;
                    if (!HasIgnoreAttributesSet(pd))
                    {
                        object value = pd.GetValue(objToSerialize);
                        if (value is IList)
                        {
                            XmlSerializeList(xe, pd.Name, serializer, (IList)value, true,
                                projectFileInfo);
                        }
                        else if (value is IDictionary)
                        {
                            XmlSerializeDictionary(xe, pd.Name, serializer, (IDictionary)value,
                                true, projectFileInfo);
                        }
                        else if (value is IVdcObject)
                        {
                            ((IVdcObject)value).XmlSerialize(xe, pd.Name, serializer, true, attrs,
                                projectFileInfo);
                        }
                        else if (value == null)
                        {
                            XmlSerializeValue(xe, pd.Name, null, attrs, projectFileInfo);
                        }
                        else if (value is Enum)
                        {
                            XmlSerializeValue(xe, pd.Name, Convert.ToInt32(value), attrs,
                                projectFileInfo);
                        }
                        else if ((value is string) || (value.GetType().IsValueType))
                        {
                            XmlSerializeValue(xe, pd.Name, value, attrs, projectFileInfo);
                        }
                        else
                        {
                            serializer.XmlSerialize(xe, pd.Name, serializer, value, true, attrs,
                                projectFileInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A property is ignored when it has XmlIgnoreAttribute, or when it has
        /// XmlIgnoreVdcSerializer with Ignore true; XmlIgnoreVdcSerializer with Ignore false does
        /// not exclude it.
        /// </summary>
        private static bool HasIgnoreAttributesSet(PropertyDescriptor propertydescriptor)
        {
            if (
                propertydescriptor.Attributes[typeof(XmlIgnoreAttribute)] !=
                null)
            {
                return true;
            }
            XmlIgnoreVdcSerializer ignoreattr =
                (XmlIgnoreVdcSerializer)
                propertydescriptor.Attributes[typeof(XmlIgnoreVdcSerializer)];
            if (ignoreattr != null)
            {
                if (ignoreattr.Ignore)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a scalar as element text. Null becomes the text "null" with no Type attribute,
        /// which the readers use to recognise it. Float, double and DateTime use the invariant
        /// culture, so 1.5 is stored as "1.5" under any locale rather than "1,5".
        /// </summary>
        private static void XmlSerializeValue(XmlElement parentelement, string newelementname,
            object value, AttributeCollection attributes, FileInfo projectFileInfo)
        {
            XmlElement xe = parentelement.OwnerDocument.CreateElement(newelementname);
            parentelement.AppendChild(xe);
            if (value == null)
            {
                xe.InnerText = "null";
            }
            else if (value is float)
            {
                xe.SetAttribute("Type", value.GetType().FullName);
                xe.InnerText = ((float)value).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is double)
            {
                xe.SetAttribute("Type", value.GetType().FullName);
                xe.InnerText = ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            else if (value is Color)
            {
                // Color carries its assembly-qualified name, because Type.GetType finds a type
                // named without its assembly only in the calling assembly and the core library.
                xe.SetAttribute("Type", value.GetType().AssemblyQualifiedName);
                // Colors round-trip as HTML colour text through ColorTranslator.ToHtml and
                // FromHtml.
                xe.InnerText = System.Drawing.ColorTranslator.ToHtml((Color)value);
            }
            else if (value is DateTime)
            {
                xe.SetAttribute("Type", value.GetType().FullName);
                xe.InnerText = ((DateTime)value).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                xe.SetAttribute("Type", value.GetType().FullName);
                string tmpval;
                if (value is string)
                {
                    // A string from a property marked XmlSerializeAsRelativePath with the flag set
                    // is stored relative to the project file's folder, unless the project file
                    // system is a zip; every other string is written unchanged.
                    XmlSerializeAsRelativePathAttribute attr = null;
                    if (attributes != null)
                    {
                        attr =
                            (XmlSerializeAsRelativePathAttribute)
                            attributes[typeof(XmlSerializeAsRelativePathAttribute)];
                    }
                    if (attr != null)
                    {
                        if (attr.SerializeAsRelativePathAttribute)
                        {
                            if (!VdcProject.projectfs.IsZip())
                            {
                                var directory = projectFileInfo.DirectoryName;
                                // The folder is passed with a trailing backslash; when
                                // DirectoryName is empty, the value is kept as given.
                                if (directory != "")
                                    tmpval = VdcProject.MakeRelativePath(directory + "\\",
                                        (string)value);
                                else
                                    tmpval = (string)value;
                            }
                            else
                            {
                                tmpval = (string)value;
                            }
                        }
                        else
                        {
                            tmpval = (string)value;
                        }
                    }
                    else
                    {
                        tmpval = (string)value;
                    }
                }
                else
                {
                    // Other value types, such as int or bool, are written with ToString and parsed
                    // back by Convert.ChangeType in XmlDeSerialize.
                    tmpval = value.ToString();
                }

                xe.InnerText = tmpval;
            }
        }

        /// <summary>
        /// Turns the image into bytes with the Bitmap type converter and then encodes those bytes
        /// as Base64.
        /// </summary>
        public static string GetImageAsBase64String(Image img)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Bitmap));
            byte[] b = (byte[])converter.ConvertTo(img, typeof(byte[]));
            return Convert.ToBase64String(b);
        }

        /// <summary>
        /// Empty Base64 text gives null. The MemoryStream is not disposed, because a Bitmap created
        /// from a stream reads from it for the Bitmap's lifetime.
        /// </summary>
        public static Image GetBase64StringAsImage(string base64string)
        {
            byte[] bitmapData = Convert.FromBase64String(base64string);
            if (bitmapData.Length != 0)
            {
                var streamBitmap = new MemoryStream(bitmapData);
                return new System.Drawing.Bitmap(streamBitmap);
            }
            return null;
        }

        /// <summary>
        /// In reference form, writes only Type and, if the list is listed, TargetObjectID. In full
        /// form, writes its ID and one Item per member, each in reference form.
        /// </summary>
        public static void XmlSerializeList(XmlElement parentelement, string newelementname,
            Serializer serializer, IList list, bool replaceobjectwithreference,
            FileInfo projectFileInfo)
        {
            XmlElement xe_colection =
                parentelement.OwnerDocument.CreateElement(newelementname);
            xe_colection.SetAttribute("Type", list.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(xe_colection);

            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(list))
                {
                    xe_colection.SetAttribute("TargetObjectID",
                        serializer.GetRefObjectIndex(list).ToString());
                }
            }
            else
            {
                xe_colection.SetAttribute("ID", serializer.GetRefObjectIndex(list).ToString());

                if (list == null)
                {
                    parentelement.InnerText = "null";
                }
                else
                {
                    foreach (object obj in list)
                    {
                        // Null members are not written, so a list [a, null, b] is read back as [a,
                        // b].
                        if (obj != null)
                        {
                            SerializeItem(xe_colection, "Item", obj, serializer, projectFileInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IVdcObject members write themselves and everything else goes through XmlSerialize. Both
        /// use reference form, so reference members become pointers while scalars are written
        /// inline.
        /// </summary>
        private static void SerializeItem(XmlElement parentelement, string newelementname, object obj,
            Serializer serializer, FileInfo projectFileInfo)
        {
            if (obj is IVdcObject)
            {
                ((IVdcObject)obj).XmlSerialize(parentelement, newelementname, serializer, true, null,
                    projectFileInfo);
            }
            else
            {
                serializer.XmlSerialize(parentelement, newelementname, serializer, obj, true, null,
                    projectFileInfo);
            }
        }

        /// <summary>
        /// Works like XmlSerializeList, except that in full form each entry is an Item holding a
        /// Key child and a Value child.
        /// </summary>
        public static void XmlSerializeDictionary(XmlElement parentelement, string newelementname,
            Serializer serializer, System.Collections.IDictionary dict,
            bool replaceobjectwithreference, FileInfo projectFileInfo)
        {
            XmlElement xe_colection =
                parentelement.OwnerDocument.CreateElement(newelementname);
            xe_colection.SetAttribute("Type", dict.GetType().AssemblyQualifiedName);
            parentelement.AppendChild(xe_colection);

            if (replaceobjectwithreference)
            {
                if (serializer.IsInRefObjectList(dict))
                {
                    xe_colection.SetAttribute("TargetObjectID",
                        serializer.GetRefObjectIndex(dict).ToString());
                }
            }
            else
            {
                xe_colection.SetAttribute("ID", serializer.GetRefObjectIndex(dict).ToString());

                if (dict == null)
                {
                    parentelement.InnerText = "null";
                }
                else
                {
                    foreach (DictionaryEntry objitem in dict)
                    {
                        XmlElement xe_entry =
                            xe_colection.OwnerDocument.CreateElement("Item");
                        xe_colection.AppendChild(xe_entry);

                        SerializeItem(xe_entry, "Key", objitem.Key, serializer, projectFileInfo);
                        // A null value passes through XmlSerialize and is written as the text
                        // "null" without a Type attribute, which XmlDeSerializeDictionary checks
                        // for.
                        SerializeItem(xe_entry, "Value", objitem.Value, serializer, projectFileInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the image from the element's Base64 text.
        /// </summary>
        private static Image XmlDeSerializeImage(Type type, XmlElement xmlElement,
            Serializer serializer)
        {
            return GetBase64StringAsImage(xmlElement.InnerText);
        }

        /// <summary>
        /// Resolves a type name read from the file. Type.GetType is tried first, ignoring case and
        /// without throwing. If that fails, only the text before the first comma, the type's full
        /// name, is looked up in each loaded assembly and the first match wins. An unknown name
        /// throws, except in the module test application, where null is returned.
        /// </summary>
        public static Type GetType(string name)
        {
            Type tempType = Type.GetType(name, false, true);
            if (tempType != null)
            {
                return tempType;
            }

            string[] parts = name.Split(new char[] { ',' });
            foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                tempType = asm.GetType(parts[0]);
                if (tempType != null)
                {
                    return tempType;
                }
            }

            if (DevelopmentSpeedUpHelpers.IsModuleTestApplication)
                return null;

            throw new Exception("Type '" + name + "' was not found");
        }

        /// <summary>
        /// The types a project file may name: value types, the types of this library and of the
        /// plug-ins built on it, and the framework's generic collections of such types.
        /// </summary>
        private static bool IsProjectType(Type type)
        {
            // A generic type is accepted only when every type argument is accepted too, so
            // Dictionary<string, X> passes or fails depending on X.
            if (type.IsGenericType && !type.GetGenericArguments().All(IsProjectType))
            {
                return false;
            }
            System.Reflection.Assembly own = typeof(Serializer).Assembly;
            // Any other type, such as a framework class outside System.Collections.Generic, is
            // rejected, and XmlDeSerialize throws for it.
            return type.IsValueType || type == typeof(string) || type == typeof(object)
                || type.Assembly == own
                || type.Assembly.GetReferencedAssemblies().Any(x => x.Name == own.GetName().Name)
                || (type.IsGenericType && type.Namespace == "System.Collections.Generic");
        }

        /// <summary>
        /// Creates a list of the given type and adds one object per child element, read according
        /// to that child's Type attribute. Children without a Type attribute are skipped.
        /// </summary>
        public static object XmlDeSerializeList(Type type, XmlElement xmlElement, Serializer serializer,
            AttributeCollection attributes, FileInfo projectFileInfo)
        {
            try
            {
                IList ienum = (IList)Activator.CreateInstance(type);

                foreach (XmlElement objitem in xmlElement.ChildNodes)
                {
                    bool typeknown = false;
                    Type t = null;
                    XmlAttribute attr = (XmlAttribute)objitem.Attributes.GetNamedItem("Type");

                    if (attr != null)
                    {
                        t = GetType(attr.Value);
                        typeknown = true;
                    }
                    if (t != null)
                    {
                        ienum.Add(XmlDeSerialize(t, objitem, serializer, null, projectFileInfo));
                    }
                    else
                    {
                        // To be able to load older module test test cases when new object types are added. 
                        if (typeknown && DevelopmentSpeedUpHelpers.IsModuleTestApplication)
                            ienum.Add(null);
                    }
                }

                return ienum;
            }
            catch (Exception exp)
            {
                exp.Message.ToString();
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Rebuilds a dictionary from Item children that each hold a Key and a Value element. Every
        /// Key must have a Type attribute; a Value without one is read as null.
        /// </summary>
        public static object XmlDeSerializeDictionary(Type type, XmlElement xmlElement,
            Serializer serializer, AttributeCollection attributes, FileInfo projectFileInfo)
        {
            System.Collections.IDictionary ienum =
                (System.Collections.IDictionary)Activator.CreateInstance(type);

            foreach (XmlElement objitem in xmlElement.ChildNodes)
            {
                XmlElement xe_key = (XmlElement)objitem.SelectSingleNode("Key");
                Type tkey =
                    GetType(
                    ((XmlAttribute)xe_key.Attributes.GetNamedItem("Type")).Value);
                object key = XmlDeSerialize(tkey, xe_key, serializer, null, projectFileInfo);

                XmlElement xe_value = (XmlElement)objitem.SelectSingleNode("Value");
                // A null value is written as "null" without a Type attribute.
                XmlAttribute xa_value = (XmlAttribute)xe_value.Attributes.GetNamedItem("Type");
                object value = xa_value == null ? null
                    : XmlDeSerialize(GetType(xa_value.Value), xe_value, serializer, null, projectFileInfo);

                ienum.Add(key, value);
            }

            return ienum;
        }

        /// <summary>
        /// Central reader. It first creates an instance of the type: an empty string, a 1×1 Bitmap,
        /// the value of a public static Instance property, or a new object built with the
        /// parameterless constructor of an accepted project type. An element with TargetObjectID
        /// returns that instance as a placeholder; otherwise the element is read according to what
        /// the instance is.
        /// </summary>
        public static object XmlDeSerialize(Type type, XmlElement xmlelement, Serializer serializer,
            AttributeCollection attributes, FileInfo projectFileInfo)
        {
            // Create an instance of the object
            object objin = null;
            if (type == typeof(string))
            {
                objin = string.Empty;
            }
            else if (type == typeof(Bitmap))
            {
                // Bitmap has no parameterless constructor, so a 1×1 bitmap serves as the instance;
                // the real pixels are read by XmlDeSerializeImage.
                objin = new Bitmap(1, 1);
            }
            else
            {
                // Every other type must pass IsProjectType before it is constructed.
                if (!IsProjectType(type))
                {
                    throw new Exception("Type '" + type.FullName + "' is not a project type");
                }
                System.Reflection.PropertyInfo instanceinfo = type.GetProperty("Instance",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (instanceinfo != null)
                {
                    // A type with a public static Instance property resolves to that object at
                    // once; its element content is not read and no placeholder is registered.
                    return instanceinfo.GetValue(null, null);
                }
                objin = Activator.CreateInstance(type);

                // Each VdcVmGroup created here is flagged as loaded from a store and added to the
                // current project's Store.
                if (type == typeof(VdcVmGroup))
                {
                    VdcVmGroup vmgroup = (VdcVmGroup)objin;
                    vmgroup.IsLoadedFromStore = true;
                    VdcProject.Instance.Store.Add(vmgroup);
                }
            }

            // An element with TargetObjectID carries no content. The fresh instance stands in for
            // the object with that ID until FixObjectReferences swaps it in.
            if (xmlelement.Attributes.Count > 0)
            {
                XmlAttribute targetidattr =
                    (XmlAttribute)xmlelement.Attributes.GetNamedItem("TargetObjectID");
                if (targetidattr != null)
                {
                    // int.Parse throws on non-numeric text, and that ends the whole read.
                    int objectid = int.Parse(targetidattr.Value);
                    serializer.AddObjectToReplace(objin, objectid);
                    return objin;
                }
            }

            if (objin is IVdcObject)
            {
                return ((IVdcObject)objin).XmlDeSerialize(xmlelement, serializer, attributes,
                    projectFileInfo);
            }
            else if (objin is System.Collections.IDictionary)
            {
                return XmlDeSerializeDictionary(type, xmlelement, serializer, attributes,
                    projectFileInfo);
            }
            else if (objin is IList)
            {
                return XmlDeSerializeList(type, xmlelement, serializer, attributes, projectFileInfo);
            }
            else if (objin is Image)
            {
                return XmlDeSerializeImage(type, xmlelement, serializer);
            }
            else
            {
                // An element with no children, or with only text, is a scalar; the text "null"
                // gives null whatever the type is.
                if (((xmlelement.FirstChild == null)
                     || (xmlelement.FirstChild.NodeType == XmlNodeType.Text)))
                {
                    object val;
                    if (xmlelement.InnerText == "null")
                    {
                        val = null;
                    }
                    else if (type == typeof(string))
                    {
                        XmlSerializeAsRelativePathAttribute attr = null;
                        if (attributes != null)
                        {
                            attr =
                                attributes[typeof(XmlSerializeAsRelativePathAttribute)] as
                                XmlSerializeAsRelativePathAttribute;
                        }
                        if (attr != null)
                        {
                            if (attr.SerializeAsRelativePathAttribute)
                            {
                                if (!VdcProject.projectfs.IsZip())
                                {
                                    // Relative paths are resolved against the project file's
                                    // folder, undoing XmlSerializeValue; in a zip project the
                                    // stored text is used unchanged.
                                    val = VdcProject.UnMakeRelativePath(xmlelement.InnerText,
                                        projectFileInfo.DirectoryName);
                                }
                                else
                                {
                                    val = xmlelement.InnerText;
                                }
                            }
                            else
                            {
                                val = xmlelement.InnerText;
                            }
                        }
                        else
                        {
                            val = xmlelement.InnerText;
                        }
                    }
                    else if (type.IsEnum)
                    {
                        // Enums were written as Int32 text, so "2" becomes the value 2 of the
                        // enum, even when no member is named for it.
                        val = Enum.ToObject(type, Convert.ToInt32(xmlelement.InnerText));
                    }
                    else if (type == typeof(IntPtr))
                    {
                        val = new IntPtr(int.Parse(xmlelement.InnerText));
                    }
                    else if (type == typeof(Color))
                    {
                        val = System.Drawing.ColorTranslator.FromHtml(xmlelement.InnerText);
                    }
                    else
                    {
                        // Remaining scalars such as int, double, bool or DateTime are parsed with
                        // the invariant culture, matching how float, double and DateTime were
                        // written.
                        val = Convert.ChangeType(xmlelement.InnerText, type,
                            CultureInfo.InvariantCulture);
                    }
                    return val;
                }
                // An element with child elements fills the instance's properties by name; a child
                // that names no property, or a read-only one, is skipped.
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(objin);
                foreach (XmlElement xmlchildelement in xmlelement.ChildNodes)
                {
                    string name = xmlchildelement.Name;
                    PropertyDescriptor property = properties[name];
                    if (property == null)
                    {
                        continue;
                    }
                    AttributeCollection propertyattributes = property.Attributes;
                    if (property.IsReadOnly)
                    {
                        continue;
                    }
                    Type childtype;
                    if (xmlchildelement.HasAttributes)
                    {
                        // A Type attribute on the child overrides the declared property type, so a
                        // property declared as a base class receives the subclass that was
                        // written. This uses Type.GetType directly, without the fallback search in
                        // GetType.
                        XmlAttribute typeattribute =
                            (XmlAttribute)xmlchildelement.Attributes.GetNamedItem("Type");
                        if (typeattribute != null)
                            childtype = Type.GetType(typeattribute.Value);
                        else
                            childtype = property.PropertyType;
                    }
                    else
                    {
                        childtype = property.PropertyType;
                    }
                    object val = XmlDeSerialize(childtype, xmlchildelement, serializer, propertyattributes,
                        projectFileInfo);
                    property.SetValue(objin, val);
                }
            }

            return objin;
        }

        /// <summary>
        /// True when type2 is type1 itself or one of its base classes. Interfaces are not
        /// considered, so (typeof(List&lt;int&gt;), typeof(IList)) gives false, while
        /// (typeof(string), typeof(object)) gives true.
        /// </summary>
        public bool IsTypeOfType(Type type1, Type type2)
        {
            List<Type> lt = GetBaseTypes(type1);
            if (lt.Contains(type2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the type and then its base classes up to object, most derived first.
        /// </summary>
        private static List<Type> GetBaseTypes(Type type)
        {
            List<Type> ltypes = new List<Type>();
            ltypes.Add(type);
            Type currenttype = type;
            while (currenttype != null)
            {
                currenttype = currenttype.BaseType;
                if (currenttype != null)
                {
                    ltypes.Add(currenttype);
                }
            }
            return ltypes;
        }
    }
}
