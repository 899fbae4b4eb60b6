/*
 * Turns object graphs to and from XML, or to indented text, by walking them with reflection.
 * ObjectIO visits each public and non-public field and property and calls a FuncSerializer
 * callback with enter, value and leave events. All calls share one SerializerPath, which holds the
 * stack of XML nodes, per-depth step data, and the current key and value. AsXml turns these events
 * into elements and attributes, or reads them back. AsText prints them. The public Save/Load/Print
 * methods set up the path and callback, then start ObjectIO at level 0. The last leave event, at
 * level -1, saves the document or stores its text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using Newtonsoft.Json.Serialization;
using System.Globalization;
using Newtonsoft.Json;

namespace ZenraFen
{
    /* SerializerPath wrapper */
    public class SerializerPathStep
    {
        /// <summary>
        /// Set by ObjectIO when the member is an array, implements IList&lt;&gt;, or is a
        /// List&lt;&gt;. AsXml then picks a child node by ArrayIndex instead of looking it up by
        /// name.
        /// </summary>
        public bool IsArray;
        /// <summary>
        /// On read, true makes AsXml take a value from the child element named by key. False makes
        /// it read an attribute of that name instead.
        /// </summary>
        public bool IsSimpleDataType;
        public int ArrayIndex;          // normally 0, but we can specify item in array we want to get to
        /// <summary>
        /// Member name at this depth; empty for levels that are not inside a member. CurrentPath
        /// skips empty steps when joining with dots.
        /// </summary>
        public string pathStep = "";
    };

    /// <summary>
    /// Mutable state shared by ObjectIO and the callback for one whole traversal. The enter and
    /// leave flags are raised one at a time; a plain value event has neither set.
    /// </summary>
    public class SerializerPath
    {
        public bool bGet;               // true when deserializing, false when serializing
        public object userdefined;      // user defined parameter
        public object ctx;              // user defined context

        /// <summary>
        /// ObjectIO compares each object it meets against this root. Meeting the root again below
        /// level 0 stops descent at that point.
        /// </summary>
        public object rooto;            // user defined serializer root object

        public bool enter;              // entering tag or object
        public string key;              // key
        /// <summary>
        /// Also passed as the constructor argument when ObjectIO has to create a missing list on
        /// read.
        /// </summary>
        public int ChildNodesCount;     // how many sub-nodes (for get array)

        public bool leave;              // leaving tag or object
        public object value;            // value

        /// <summary>
        /// On write, names the element created for each array item. On read, holds the name of the
        /// node found, which ObjectIO uses to choose a derived type.
        /// </summary>
        public string TypeName;         // Type of element (only for non-structured types)

        /// <summary>
        /// Index into step for the member being handled. The value -1 marks the final leave event
        /// that finishes the document.
        /// </summary>
        public int level;


        /// <summary>
        /// Joins every step in order, adding an index for array steps. For example, steps "Items"
        /// (array, index 2) and "Name" give "Items[2].Name".
        /// </summary>
        public string CurrentPath
        {
            get
            {
                string rev = "";
                foreach (SerializerPathStep step in this.step)
                {
                    if (rev.Length > 0 && step.pathStep.Length > 0)
                        rev += ".";
                    rev += step.pathStep;
                    if (step.IsArray) rev += "[" + step.ArrayIndex.ToString() + "]";
                }
                return rev;
            }
        }

        /// <summary>
        /// Same joining as CurrentPath, but over the first n steps only. An n larger than
        /// step.Count makes the list indexer throw.
        /// </summary>
        public string PathInfo(int n)
        {
            string rev = "";
            for (int i = 0; i < n; i++)
            {
                SerializerPathStep step = this.step[i];
                if (rev.Length > 0 && step.pathStep.Length > 0)
                    rev += ".";
                rev += step.pathStep;
                if (step.IsArray) rev += "[" + step.ArrayIndex.ToString() + "]";
            }
            return rev;
        }

        /// <summary>
        /// Example: for i = 1 with steps "Items" (array, index 0) and "Name", the result is "'step:
        /// 1 &lt;Items[0]&gt;: Name'".
        /// </summary>
        public string StepInfo(int i)
        {
            string rev = "'step: " + i.ToString() + " <" + PathInfo(i) + ">: " + step[i].pathStep;
            if (step[i].IsArray) rev += "(array)";
            rev += "'";
            return rev;
        }

        /// <summary>
        /// Gives "(enter)", "(leave)", "(enter,leave)" or "()" for a plain value event.
        /// </summary>
        public string Flags
        {
            get
            {
                string rev = "";
                if (enter)
                {
                    rev += "enter";
                }
                if (leave)
                {
                    if (rev.Length > 0)
                        rev += ",";
                    rev += "leave";
                }
                return "(" + rev + ")";
            }
        }

        public override string ToString()
        {
            return "CurrentPath = " + CurrentPath +
                " Flags = " + Flags + " CurrentStep = " + StepInfo(level);
        }

        /// <summary>
        /// Receives the debug messages emitted while g_bDebugObjectIO is set; the body does nothing
        /// with them.
        /// </summary>
        public void DPrintf(string format, params object[] args)
        {
        }

        // -------------------------------------------
        public List<object> path = new List<Object>();
        /// <summary>
        /// One entry per depth. ObjectIO keeps at least level+4 entries so lookups two levels
        /// deeper stay in range. The path list above it is the stack of XmlNode objects, with the
        /// current parent on top.
        /// </summary>
        public List<SerializerPathStep> step = new List<SerializerPathStep>();
    };

    /// <summary>
    /// Entry points, the two callbacks, and the recursive ObjectIO walker that drives them.
    /// </summary>
    public static class GenericsSerializer
    {
        /// <summary>
        /// Gates every DPrintf call in ObjectIO and AsXml.
        /// </summary>
        public static bool g_bDebugObjectIO = false;

        /// <summary>
        /// Returns false on an enter event when the node being looked for does not exist. ObjectIO
        /// then skips that object or member.
        /// </summary>
        public delegate bool FuncSerializer(SerializerPath path);

        /// <summary>
        /// The file name goes in as userdefined, and AsXml saves the document there on the final
        /// leave. Returns the XmlDocument that was built.
        /// </summary>
        public static object SaveXml(string fileName, object o)
        {
            object oMut = o;
            if (o == null)
            {
                throw new SerializerException("Invalid argument used with SaveXml function call");
            }

            return ObjectIO(ref oMut, AsXml, false, o.GetType(), fileName, null);
        }


        /// <summary>
        /// With bIncludeRootNode false, the document's InnerXml is returned as is. Otherwise it is
        /// saved through an XmlTextWriter into memory as UTF-8 without a byte-order mark. Only
        /// ms.Length bytes are decoded, because GetBuffer can return a buffer longer than the
        /// written data.
        /// </summary>
        public static string ToXmlString(object o, bool bIncludeRootNode = true)
        {
            object oMut = o;
            if (o == null)
            {
                throw new SerializerException("Invalid argument used with ToXmlString function call");
            }

            XmlDocument doc = (XmlDocument)ObjectIO(ref oMut, AsXml, false, o.GetType(), null, null);
            if (!bIncludeRootNode)
            {
                return doc.InnerXml;
            }

            MemoryStream ms = new MemoryStream();
            XmlTextWriter xw = new XmlTextWriter(ms, new UTF8Encoding(false));

            doc.Save(xw);
            xw.Flush();

            return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
        }

        public static object FromXmlString(string xml, Type type)
        {
            object o = null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the markup are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // The loaded document is passed as userdefined. AsXml uses it in place of a file name
            // when it is not a string.
            ObjectIO(ref o, AsXml, true, type, doc, null);

            return o;
        }

        /// <summary>
        /// Seeds the node stack with toNode, so AsXml adopts toNode's OwnerDocument and appends the
        /// root element under toNode. The return value is that owner document.
        /// </summary>
        public static object SaveXmlNode(XmlNode toNode, object o)
        {
            object oMut = o;
            if (o == null)
            {
                throw new SerializerException("Invalid argument used with SaveXmlNode function call");
            }
            SerializerPath sp = new SerializerPath();
            sp.userdefined = null;
            sp.bGet = false;
            sp.ctx = null;
            sp.rooto = o;
            sp.path.Add(toNode);

            return ObjectIO(ref oMut, AsXml, false, o.GetType(), null, sp);
        }

        /// <summary>
        /// A non-null o is filled in place; otherwise a new instance of type is created. The file's
        /// root element name must match the type's name, or AsXml throws.
        /// </summary>
        public static object LoadXml(string fileName, Type type, object o = null)
        {
            ObjectIO(ref o, AsXml, true, type, fileName, null);

            return o;
        }

        /// <summary>
        /// The document element is pushed first, so the first enter event only checks its name
        /// against the type name.
        /// </summary>
        public static object LoadXmlFromXml(XmlDocument doc, Type type, object o = null)
        {
            SerializerPath sp = new SerializerPath();
            sp.userdefined = null;
            sp.bGet = true;
            sp.ctx = doc;
            sp.rooto = o;
            sp.path.Add(doc.DocumentElement);

            ObjectIO(ref o, AsXml, true, type, null, sp);

            return o;
        }

        /// <summary>
        /// Looks for the first direct child whose name equals typeof(T).Name. If there is none,
        /// returns a freshly constructed T instead of failing.
        /// </summary>
        public static T Deserialize<T>(XmlNode parentNode) where T : new()
        {
            string className = typeof(T).Name;
            XmlNode childNode = parentNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == className);


            if (childNode == null)
                return new T();

            return (T)GenericsSerializer.LoadXmlNode(childNode, typeof(T));
        }



        /// <summary>
        /// Reads type from fromNode itself, which must be named like the type. A non-null o is
        /// filled rather than replaced.
        /// </summary>
        public static object LoadXmlNode(XmlNode fromNode, Type type, object o = null)
        {
            SerializerPath sp = new SerializerPath();
            sp.userdefined = null;
            sp.bGet = true;
            sp.ctx = null;
            sp.rooto = o;
            sp.path.Add(fromNode);

            ObjectIO(ref o, AsXml, true, type, null, sp);

            return o;
        }

        /// <summary>
        /// Any exception becomes a false result with its message in error. It also fails when the
        /// loaded object's runtime type is not exactly type, for example when a derived instance
        /// was passed in as o.
        /// </summary>
        public static bool TryToLoadXml(string fileName, Type type, ref object o, ref string error)
        {
            try
            {
                ObjectIO(ref o, AsXml, true, type, fileName, null);
                if (o.GetType() != type)
                {
                    error = "File '" + fileName + "' does not matches to '" + type.Name + "' file format specification";
                    return false;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// userdefined stays null, so AsText writes straight to the console.
        /// </summary>
        public static void Print(object o)
        {
            object oMut = o;
            ObjectIO(ref oMut, AsText, false, o.GetType(), null, null);
        }

        /// <summary>
        /// Starting userdefined as an empty string makes AsText append to it instead of printing.
        /// The accumulated text is read back afterwards.
        /// </summary>
        public static string SPrint(object o)
        {
            object oMut = o;
            SerializerPath sp = new SerializerPath();
            sp.userdefined = "";
            sp.bGet = false;
            sp.rooto = oMut;
            ObjectIO(ref oMut, AsText, false, o.GetType(), "", sp);
            return (string)sp.userdefined;
        }

        /// <summary>
        /// An empty userdefined means AsXml does not save to a file on the final leave. Instead it
        /// replaces userdefined with the document's OuterXml, which is returned.
        /// </summary>
        public static string XmlPrint(object o)
        {
            object oMut = o;
            SerializerPath sp = new SerializerPath();
            sp.userdefined = "";
            sp.bGet = false;
            sp.rooto = oMut;
            ObjectIO(ref oMut, AsXml, false, o.GetType(), null, sp);
            return (string)sp.userdefined;
        }

        /// <summary>
        /// Uses the framework XmlSerializer instead of ObjectIO. The empty prefix/namespace pair
        /// keeps the default xsi and xsd namespace declarations off the root element.
        /// </summary>
        public static void SaveXml2(string file, object o)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (TextWriter writer = new StreamWriter(file))
            {
                serializer.Serialize(writer, o, ns);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Reads a file written by SaveXml2 using the framework XmlSerializer.
        /// </summary>
        public static object LoadXml2(string fileName, Type type)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlSerializer serializer = new XmlSerializer(type);
            TextReader reader = new StreamReader(fileName);
            object o = serializer.Deserialize(reader);
            reader.Close();
            return o;
        }

        /// <summary>
        /// Indents two spaces per level. A null userdefined sends output to the console; a string
        /// collects it. Example: a value event at level 2 with key "Name" and value "abc" emits "
        /// Name : abc,". Array items omit the key. The final leave at level -1 emits nothing.
        /// </summary>
        public static bool AsText(SerializerPath path)
        {
            string tabs = "";
            string sb = (string)path.userdefined;

            if (path.level >= 0)
                tabs = "".PadRight(path.level * 2);

            if (path.enter)
            {
                if (sb == null) Console.WriteLine(tabs + path.key + " = {");
                else path.userdefined += tabs + path.key + " = {\n";
                return true;
            }

            if (path.leave)
            {
                if (path.level >= 0)
                {
                    if (sb == null) Console.WriteLine(tabs + "}\n");
                    else path.userdefined += tabs + "}\n";
                }
                return true;
            }

            if (sb == null) Console.Write(tabs);
            else path.userdefined += tabs;
            if (!path.step[path.level].IsArray)
            {
                if (sb == null) Console.Write(path.key + " : ");
                else path.userdefined += path.key + " : ";
            }
            if (sb == null) Console.WriteLine(path.value.ToString() + ",");
            else path.userdefined += path.value.ToString() + ",\n";

            return true;
        }

        /// <summary>
        /// Serializes / deserializes object path to / from XML document, file or string.
        /// </summary>
        /// <param name="path">SerializerPath</param>
        public static bool AsXml(SerializerPath path)
        {
            XmlDocument doc;
            XmlNode node;

            // The first call sets up the document. A single seeded node supplies its
            // OwnerDocument. Otherwise a new document is created, and on read it is loaded from
            // the file path in userdefined or taken from the XmlDocument passed there. Its root is
            // then name-checked and pushed.
            if (path.ctx == null)
            {
                if (path.path.Count == 1 && path.path[0] != null)
                {
                    path.ctx = doc = ((XmlNode)path.path[0]).OwnerDocument;
                }
                else
                {
                    path.ctx = doc = new XmlDocument();
                    doc.XmlResolver = null;
                    if (path.bGet == true)
                    {
                        if (path.userdefined is string) doc.Load((string)path.userdefined);
                        else doc = (XmlDocument)path.userdefined;

                        if (doc.DocumentElement.Name != path.key)
                        {
                            throw new Exception("Trying to load structure '" + doc.DocumentElement.Name + "' as '" + path.key + "' - probably file format changed in incompatible manner");
                        }
                        path.path.Add(doc.DocumentElement);
                    }
                }
            }
            doc = (XmlDocument)path.ctx;

            // On read, the root element is already on the stack when the level 0 enter arrives, so
            // only its name is checked and nothing is pushed. Example: loading type Settings
            // requires a <Settings> root.
            if (path.bGet && path.level == 0 && path.enter == true && path.path.Count == 1)
            {
                node = (XmlNode)path.path[0];
                if (node.Name != path.key)
                {
                    throw new Exception("Trying to load structure '" + node.Name + "' as '" + path.key + "' - probably file format changed in incompatible manner");
                }
                return true;
            }

            string key = path.key;

            if (g_bDebugObjectIO) path.DPrintf("XML({0}): {1}: {2}", path.path.Count, path.Flags, key);

            // On write, an enter creates an element named key under the stack top, or at document
            // level if the stack is empty, and pushes it. On read, it finds the matching child,
            // pushes it, and records its child count, name and text for ObjectIO.
            if (path.enter == true)
            {
                if (path.bGet == false)
                {
                    node = doc.CreateElement(key);
                    if (path.path.Count != 0) ((XmlNode)path.path[path.path.Count - 1]).AppendChild(node);
                    else doc.AppendChild(node);
                    path.path.Add(node);
                }
                else
                {
                    if (path.step[path.level].IsArray)
                    {
                        if (g_bDebugObjectIO) path.DPrintf("XML({0}): Threating as array", path.path.Count);
                        node = (XmlNode)path.path[path.path.Count - 1];
                        // XmlNodeList returns null for an index past the end, which ends the
                        // lookup with false.
                        node = node.ChildNodes[path.step[path.level].ArrayIndex];
                        if (node == null) return false;
                        path.path.Add(node);
                        path.ChildNodesCount = node.ChildNodes.Count;
                        if (g_bDebugObjectIO) path.DPrintf("XML({0}): Child node count: {1}", path.path.Count, path.ChildNodesCount);
                        path.TypeName = node.Name;
                        path.value = node.InnerText;
                    }
                    else
                    {
                        if (g_bDebugObjectIO) path.DPrintf("XML({0}): Threating as subnode", path.path.Count);
                        // The XmlNode string indexer returns the first child element with that
                        // name, or null.
                        node = ((XmlNode)path.path[path.path.Count - 1])[key];
                        if (node == null)
                        {
                            return false;
                        }
                        path.path.Add(node);
                        path.ChildNodesCount = node.ChildNodes.Count;
                        if (g_bDebugObjectIO) path.DPrintf("XML({0}): Child node count: {1}", path.path.Count, path.ChildNodesCount);
                        path.TypeName = node.Name;
                        path.value = node.InnerText;
                    }
                }
                return true;
            }

            // Pops the node pushed by the matching enter. On write, the level -1 leave saves to
            // the file named in userdefined, or stores OuterXml there when no name is given.
            if (path.leave == true)
            {
                if (path.path.Count != 0)
                    path.path.RemoveAt(path.path.Count - 1);
                if (path.level == -1 && path.bGet == false)
                {
                    if (!string.IsNullOrEmpty(path.userdefined as string)) doc.Save((string)path.userdefined);
                    else path.userdefined = doc.OuterXml;
                }
                return true;
            }

            // The stack top is the element of the object that owns the current member.
            node = (XmlNode)path.path[path.path.Count - 1];

            if (path.bGet == false)
            {
                // Array items become child elements named by TypeName. Other simple members become
                // attributes on the owner's element. For example, an int member Width = 10 on
                // Settings writes <Settings Width="10">.
                if (path.step[path.level].IsArray)
                {
                    node = doc.CreateElement(path.TypeName);
                    node.InnerText = path.value.ToString();
                    ((XmlNode)path.path[path.path.Count - 1]).AppendChild(node);
                }
                else
                {
                    XmlAttribute attr = doc.CreateAttribute(path.key);
                    attr.InnerText = path.value.ToString();
                    if (g_bDebugObjectIO) path.DPrintf("create attribute with key = '{0}', value = '{1}'", path.key, path.value);
                    node.Attributes.Append(attr);
                }
            }
            else
            {
                // An array item is read from the child at ArrayIndex of the list element.
                if (path.step[path.level].IsArray)
                {
                    if (g_bDebugObjectIO) path.DPrintf("get array index '{0}'", path.step[path.level].ArrayIndex);
                    node = node.ChildNodes[path.step[path.level].ArrayIndex];
                    if (node == null)
                    {
                        return false;
                    }
                    path.value = node.InnerText;
                    return true;
                }
                else
                {
                    // A member flagged as simple is read from the child element named key; other
                    // members are read from an attribute of that name.
                    if (path.step[path.level].IsSimpleDataType == true)
                    {
                        node = ((XmlNode)path.path[path.path.Count - 1])[path.key];
                        if (g_bDebugObjectIO) path.DPrintf("get xml node '{0}'", path.key);
                    }
                }
                if (node == null)
                {
                    return false;
                }

                if (path.step[path.level].IsSimpleDataType == true)
                {
                    path.value = node.InnerText;
                    if (g_bDebugObjectIO) path.DPrintf("xml node value '{0}'", path.value);
                }
                else
                {
                    // A missing attribute returns false. ObjectIO reset path.value to ""
                    // beforehand, so the member then falls back to its default or stays unchanged.
                    if (node.Attributes == null)
                    {
                        return false;
                    }
                    if (node.Attributes.GetNamedItem(path.key) == null)
                    {
                        return false;
                    }
                    path.value = node.Attributes[path.key].Value;
                    if (g_bDebugObjectIO) path.DPrintf("xml node value '{0}' using key '{1}'", path.value, path.key);
                }

            }
            return true;
        }

        /// <summary>
        /// These types are emitted as a single text value instead of a nested element. Color and
        /// DateTime get their own string conversion in ObjectIO.
        /// </summary>
        public static bool IsSimpleDataType(Type type)
        {
            if (type == typeof(bool) ||
                type == typeof(double) ||
                type == typeof(int) ||
                type.IsEnum == true ||
                type == typeof(string) ||
                type == typeof(float) ||
                type == typeof(long) ||
                type == typeof(short) ||
                type == typeof(System.Drawing.Color) ||
                type == typeof(System.DateTime)
                )
                return true;
            return false;
        }


        /// <summary>
        /// Backticks become underscores. If a '&gt;' is present, only the characters between the
        /// first character and that '&gt;' are kept. Examples: "List`1" gives "List_1", and
        /// "&lt;Width&gt;x" gives "Width".
        /// </summary>
        private static string KeyDemangle(string key)
        {
            key = key.Replace("`", "_");
            int i = key.IndexOf('>');
            if (i != -1) 
                key = key.Substring(1, i - 1);
            return key;
        }

        /// <summary>
        /// Expects eight hex digits in AARRGGBB order, with an optional '#'. For example,
        /// "#FF102030" gives A 255, R 16, G 32, B 48. Any other length leaves all four channels at
        /// 0.
        /// </summary>
        public static Color HexToColor(string hexColor)
        {
            //Remove # character if there is one.
            if (hexColor.IndexOf('#') != -1)
            {
                hexColor = hexColor.Replace("#", "");
            }


            int alpha = 0;
            int red = 0;
            int green = 0;
            int blue = 0;

            //Checking hex color
            if (hexColor.Length == 8)
            {
                //With alpha
                alpha = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                red = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                green = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                blue = int.Parse(hexColor.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            //Conversion
            return Color.FromArgb(alpha, red, green, blue);
        }

        public static void DPrintf(string format, params object[] args)
        {
        }

        /// <summary>
        /// Closes the generic GetDefault&lt;T&gt; over t through reflection and invokes it. The
        /// result is null for reference types and a boxed zero value for value types, such as 0 for
        /// int.
        /// </summary>
        public static object GetDefault(Type t)
        {
            Func<object> f = GetDefault<object>;
            return f.Method.GetGenericMethodDefinition().MakeGenericMethod(new Type[] { t }).Invoke(null, null);
        }

        static T GetDefault<T>()
        {
            return default(T);
        }

        /// <summary>
        /// value must be a string. Strings are returned unchanged. Empty input or a failed
        /// Convert.ChangeType yields the type's default, so "abc" read as int becomes 0.
        /// </summary>
        public static object ConvertPrimitive(object value, Type type)
        {
            string s_value = (string)value;
            if (type == typeof(string)) return value;
            if (String.IsNullOrEmpty(s_value)) return GetDefault(type);
            try
            {
                return Convert.ChangeType(s_value, type);
            }
            catch
            {
                return GetDefault(type);
            }
        }

        /// <summary>
        /// Recursive walk. On write, it reads values from o and hands them to serializer. On read,
        /// it creates or fills o from what serializer supplies. level is the nesting depth. Level 0
        /// returns path.ctx, the XmlDocument for AsXml; deeper calls return null.
        /// </summary>
        public static object ObjectIO(ref object o, FuncSerializer serializer, bool bGet, Type type, object userdefined = null, object patho = null, int level = 0)
        {
            SerializerPath path = (SerializerPath)patho;
            if (path == null)
            {
                path = new SerializerPath();
                path.userdefined = userdefined;
                path.bGet = bGet;
                path.rooto = o;
            }
            else
            {
                // Meeting the root object again below level 0 returns at once, without any
                // callback.
                if (path.rooto == o && o != null)
                {
                    if (level != 0) return null;
                }
            }

            path.level = level;
            // Keeps step entries up to level+3 available, because member handling writes
            // step[level+1] after level has already been raised once.
            while (level + 4 > path.step.Count)
            {
                path.step.Add(new SerializerPathStep { IsArray = false, ArrayIndex = 0, IsSimpleDataType = false });
            }

            // More than 30 nested levels is treated as a self-referencing type and aborts the
            // traversal.
            if (level > 30)
            {
                throw new SerializerException("Serializer: When trying to serialize data it looks like we are going too deep into it's structures. Potential cause could be that data type reflects itself or have some sort of tree-like structure, which is difficult to serialize - please use [XmlIgnore] tag to disable serialization of given data type.\nPath: " + path.CurrentPath + " Type: " + type.ToString());
            }

            // A null value on write emits nothing, so that member is simply absent from the
            // output.
            if (bGet == false && o == null)
            {
                return null;
            }

            bool bTryIdentifyType = false;

            // On write, the runtime type is used, so a list declared with a base type writes each
            // item as its actual type. TypeName records that type's name for item elements.
            if (bGet == false && o != null)
            {   // get runtime type for case like when we are passing list of objects - not list of ValueTypes
                type = o.GetType();
                path.step[path.level].IsSimpleDataType = IsSimpleDataType(type);
                path.TypeName = type.Name;
            }
            // Reading into an object-typed slot forces an enter event even for simple types. This
            // way the node's name arrives in TypeName and its text in path.value.
            if (type == typeof(object) && bGet == true)
            {
                bTryIdentifyType = true;
            }
            if (type == typeof(ValueType))
            {
                type = o.GetType();
            }

            // Compound types get an enter event keyed by the demangled type name, such as <Point>
            // for a Point. If the callback fails, the target is set to null and nothing more is
            // done.
            if (IsSimpleDataType(type) == false || bTryIdentifyType == true)
            {
                path.enter = true;
                path.key = KeyDemangle(type.Name);

                if (serializer(path) == false)
                {
                    path.enter = false;
                    o = null;
                    return null;
                }
                path.enter = false;
            }

            // When reading into a null target, the element name read by the enter callback
            // (TypeName) picks a concrete type in the declared type's namespace. The lookup tries
            // Type.GetType first, then every loaded assembly. A name that resolves nowhere, or to a
            // type that does not derive from the declared type, keeps the declared type.
            if (bGet == true && o == null)
            {
                Type _type = Type.GetType(type.Namespace + "." + path.TypeName);
                if (_type == null)
                {
                    foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        _type = asm.GetType(type.Namespace + "." + path.TypeName);
                        if (_type != null)
                            break;
                    }
                }
                if (_type != null && type != _type && type.IsAssignableFrom(_type)) type = _type;
            }

            if (level == 0)
            {
                if (g_bDebugObjectIO) path.DPrintf("--------------- {0} --------------------", (bGet == false) ? "Serializing" : "Deserializing");
            }
            if (g_bDebugObjectIO) path.DPrintf("{0}", type);

            // A Color travels as a lowercase AARRGGBB hex string handled at the same level. For
            // example, FromArgb(255,16,32,48) is written as "ff102030".
            if (type == typeof(System.Drawing.Color))
            {
                object hexstr = null;
                if (bGet == false)
                {
                    Color clr = (Color)o;
                    hexstr = string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", clr.A, clr.R, clr.G, clr.B);
                }
                ObjectIO(ref hexstr, serializer, bGet, typeof(string), userdefined, patho, level);
                if (bGet == true)
                {
                    o = HexToColor((string)hexstr);
                }
                if (g_bDebugObjectIO) path.DPrintf("Type: '{0}' Value: '{1}'", type, (string)hexstr);
                return null;
            }

            // A DateTime is written with the invariant culture. On read, empty text yields
            // DateTime.MinValue and anything else is parsed with the invariant culture.
            if (type == typeof(System.DateTime))
            {
                object time = null;
                if (bGet == false)
                {
                    time = ((DateTime)o).ToString(CultureInfo.InvariantCulture);
                }
                ObjectIO(ref time, serializer, bGet, typeof(string), userdefined, patho, level);
                if (bGet == true)
                {
                    string s_time = (string)time;
                    if (string.IsNullOrEmpty(s_time))
                    {
                        o = DateTime.MinValue;
                    }
                    else
                    {
                        o = DateTime.Parse(s_time, CultureInfo.InvariantCulture);
                    }
                }
                if (g_bDebugObjectIO) path.DPrintf("Type: '{0}' Value: '{1}'", type, (string)time);
                return null;
            }

            // A null string is written as "". A float is turned into invariant text first, so the
            // decimal separator is always '.'.
            if (IsSimpleDataType(type) == true)
            {
                if (type == typeof(string) && o == null) o = "";
                if (type == typeof(float) && o != null) o = ((float)o).ToString(CultureInfo.InvariantCulture); 
                if (bTryIdentifyType == false)
                {
                    // On read, value is reset to "" before the callback, so a failed lookup leaves
                    // "" rather than a stale value.
                    if (bGet == false) path.value = o;
                    else path.value = "";

                    serializer(path);
                }
                if (bGet == true)
                {
                    o = path.value;
                }
                if (g_bDebugObjectIO) path.DPrintf("Type: '{0}' Value: '{1}'", type, path.value);

                // An object-typed slot already got its text during the enter event. It falls
                // through to the leave event so the pushed node is popped.
                if (bTryIdentifyType == false)
                {
                    return null;
                }
            }
            else
            {
                if (bGet == true)
                {   // Deserialization
                    // A null target is constructed with its parameterless constructor. A type
                    // without one stops with an error naming the member path.
                    if (o == null)
                    {
                        try
                        {
                            o = Activator.CreateInstance(type);
                        }
                        catch (MissingMethodException)
                        {
                            throw new SerializerException(String.Format("Internal error: Data type '{0}' needs to declare it's own empty constructor (Member is located at path '{1}')", type.ToString(), path.CurrentPath));
                        }
                    }
                }

                {
                    // Prepares the step below this object. From here on, level is the depth of the
                    // members being visited.
                    SerializerPathStep childStep = path.step[level + 1];
                    childStep.IsArray = false;
                    childStep.IsSimpleDataType = false;
                    childStep.pathStep = "";
                    path.level = level = level + 1;
                }

                // Members are taken from the runtime type, so fields added by derived types are
                // included.
                foreach (MemberInfo res in o.GetType().GetFieldsAndProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    string key = KeyDemangle(res.Name);

                    path.key = key;

                    object f = null;
                    type = res.GetUnderlyingType();
                    string stype = type.ToString();

                    // Get-only properties are skipped, except lists, which can still be filled in
                    // place through their getter.
                    if (type.IsList() == false && res is PropertyInfo && ((PropertyInfo)res).GetSetMethod() == null)
                    {   // Skip properties that have no set methods - without set no value can be deserialized
                        if (g_bDebugObjectIO) path.DPrintf("Field '{0}' has only get method, won't be serialized.", key);
                        continue;
                    }

                    // Types whose full names contain ".Timer", "System.Void*" or IContainer, and
                    // the exact type System.Windows.Forms.Control, are skipped.
                    if (stype.IndexOf(".Timer") != -1 || stype.IndexOf("System.Void*") != -1 || stype == "System.Windows.Forms.Control" || stype.IndexOf("System.ComponentModel.IContainer") != -1)
                    {
                        if (g_bDebugObjectIO) path.DPrintf("Field '{0}' type is ignored.", key);
                        continue;
                    }

                    // Any member whose name contains "parent" in any case is skipped, for example
                    // ParentNode or isParented.
                    if (res.Name.IndexOf("parent", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        if (g_bDebugObjectIO) path.DPrintf("Field '{0}' name includes 'parent' - ignored.", key);
                        continue;
                    }

                    if (type.BaseType == typeof(MulticastDelegate))
                    {
                        if (g_bDebugObjectIO) path.DPrintf("Field '{0}' type is delegate - ignored.", key);
                        continue;
                    }

                    {
                        bool bIgnore = false;
                        // A NonSerialized, NoSerialize or XmlIgnore attribute excludes the member;
                        // XmlIgnore is matched by its type name.
                        foreach (Attribute attr in res.GetCustomAttributes(true))
                        {
                            if (attr.GetType() == typeof(NonSerializedAttribute) ||
                                attr.GetType() == typeof(NoSerializeAttribute) ||
                                attr.GetType().ToString() == "System.Xml.Serialization.XmlIgnoreAttribute")
                            {
                                bIgnore = true;
                                break;
                            }
                        }
                        if (bIgnore == true)
                        {
                            if (g_bDebugObjectIO) path.DPrintf("Field '{0}' serialization is blacklisted by [NoSerialize] attribute.", key);
                            continue;
                        }

                        // The current value is read in both directions, so objects and lists that
                        // already exist are filled in place on read. An enum is written by its
                        // member name; a value with no single name keeps its numeric value.
                        f = res.GetValue(o);
                        if (f != null && type.IsEnum == true)
                        {
                            object innerValue = Enum.GetName(type, f);
                            if (innerValue != null)
                            {
                                f = innerValue;
                            }
                        }
                    }

                    // Describes this member to the callback: its name, and whether it is an array,
                    // an IList<> implementation or a List<>.
                    SerializerPathStep childStep = path.step[level + 1];
                    childStep.IsArray = ReflectionExtensions.GetUnderlyingType(res).IsArray;
                    childStep.IsSimpleDataType = false;
                    childStep.ArrayIndex = 0;
                    childStep.pathStep = key;

                    bool shouldResizeCollection = false;

                    foreach (var item in type.GetInterfaces())
                    {
                        if (item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IList<>))
                        {
                            childStep.IsArray = true;

                            break;
                        }
                    }

                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        childStep.IsArray = true;
                    }

                    // A list gets its own element named after the member. If that element is
                    // missing on read, the member is left untouched and no leave event is sent.
                    if (childStep.IsArray == true)
                    {
                        childStep.IsArray = true;

                        path.enter = true;
                        bool load = serializer(path);
                        path.enter = false;

                        IList list = f as IList;

                        if (load == true)
                        {
                            if (f == null)
                            {
                                // A null list is created with the node count as its argument. With
                                // three child nodes, that is new int[3] for an array or new
                                // List<int>(3) for a list.
                                f = Activator.CreateInstance(type, new object[] { path.ChildNodesCount });
                                list = f as IList;

                                ReflectionExtensions.SetValue(res, o, f);
                            }

                            // Fixed-size lists such as arrays are assigned by index. Others
                            // receive items through Add, after anything they already hold.
                            shouldResizeCollection = !list.IsFixedSize;

                            // The item type comes from the generic argument, the array element
                            // type, or the implemented IList<> interface, in that order.
                            if (type.IsGenericType)
                                type = type.GetGenericArguments()[0];
                            else if (type.GetElementType() != null)
                                type = type.GetElementType();
                            else
                            {
                                Type faT = type.GetInterfaces().Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IList<>)).FirstOrDefault();
                                if (faT == null)
                                {
                                    throw new SerializerException("Internal error - Unsupported data type is being serialized / deserialized");
                                }

                                type = faT.GetGenericArguments()[0];
                            }

                            if (list != null)
                            {
                                // Simple items are written as elements named by TypeName. bool,
                                // double and int use those lowercase names; other types use their
                                // type name, such as "String".
                                if (IsSimpleDataType(type))
                                {
                                    childStep.IsSimpleDataType = true;
                                    path.TypeName = type.Name;
                                    if (type == typeof(bool)) path.TypeName = "bool";
                                    if (type == typeof(double)) path.TypeName = "double";
                                    if (type == typeof(int)) path.TypeName = "int";
                                }

                                // On read, the count comes from the child nodes of the list
                                // element; on write, from the list itself.
                                int n;
                                if (bGet == true)
                                {   // we are using such a way of doing things, to handle cases when list is not initialized - eg. has null value 
                                    n = path.ChildNodesCount;
                                } else
                                {
                                    n = list.Count;
                                }
                                if (g_bDebugObjectIO) path.DPrintf("{0,-20}  {1}[{2}]", type.Name, key, n);

                                for (int i = 0; i < n; i++)
                                {
                                    childStep.ArrayIndex = i;
                                    object oo = null;
                                    if (bGet == false) oo = list[i];
                                    // Each item is visited one level deeper with ArrayIndex set to
                                    // i. path.level is restored afterwards because the recursion
                                    // changes it.
                                    ObjectIO(ref oo, serializer, bGet, type, null, path, level + 1);
                                    path.level = level;
                                    if (bGet == true)
                                    {
                                        if (childStep.IsSimpleDataType == true)
                                        {
                                            // Simple items come back as text. For doubles, commas
                                            // are replaced first, so "1,5" becomes 1.5. Enums are
                                            // parsed by name ignoring case. float and double use
                                            // the invariant culture; other types use the current
                                            // culture.
                                            if (type == typeof(double)) oo = ((string)oo).Replace(",", ".");
                                            oo = type.IsEnum ? Enum.Parse(type, (string)oo, true) : Convert.ChangeType(oo, type, type == typeof(float) || type == typeof(double) ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
                                        }

                                        if (shouldResizeCollection == false) list[i] = oo;
                                        else list.Add(oo);
                                    }
                                }
                            }
                            // Pops the list element pushed by the enter event above.
                            path.leave = true;
                            serializer(path);
                            path.leave = false;
                        }
                    }
                    else
                    {
                        if (g_bDebugObjectIO) path.DPrintf("{0,-20}  {1}", type.Name, key);
                        // A compound member is wrapped in an element named after the member, which
                        // holds the element named after its type. For example, a member Pos of
                        // type Point writes <Pos><Point X="1" .../></Pos>.
                        if (IsSimpleDataType(type) == false)
                        {
                            path.level = level = level + 1;

                            childStep = path.step[level + 1];
                            childStep.IsArray = false;
                            childStep.IsSimpleDataType = false;
                            childStep.pathStep = key;

                            path.enter = true;
                            // A missing wrapper on read is skipped only when the member has a
                            // DataMember attribute with IsRequired false. Otherwise it is an
                            // error.
                            if (serializer(path) == false)
                            {
                                DataMemberAttribute attribute = res.GetCustomAttribute<DataMemberAttribute>();
                                if (attribute != null && !attribute.IsRequired)
                                {
                                    path.level = level = level - 1;
                                    path.enter = false;
                                    continue;
                                }
                                throw new SerializerException(String.Format("Could not deserialize run-time object '{0}' from internal path '{1}', element '{2}' - does not exists", type.ToString(), path.CurrentPath, type.Name));
                            }
                            path.enter = false;

                        }

                        // For simple types this sends one value event; for compound types it fills
                        // f.
                        ObjectIO(ref f, serializer, bGet, type, null, path, level + 1);

                        path.level = level;
                        // Clears the step name, returns to the member's level, and pops the
                        // wrapper element.
                        if (IsSimpleDataType(type) == false)
                        {
                            path.step[path.level].pathStep = "";
                            path.level = level = level - 1;
                            path.leave = true;
                            serializer(path);
                            path.leave = false;
                        }

                        // Simple results are converted from path.value. An empty enum name, or a
                        // float or double that cannot be parsed, leaves the member unchanged.
                        // Compound, Color and DateTime members receive f.
                        if (bGet == true)
                        {
                            if (type.IsEnum == true)
                            {
                                string val = ((string)path.value);
                                if (val != "")
                                {
                                    object x = Enum.Parse(type, val, true);
                                    ReflectionExtensions.SetValue(res, o, x);
                                }
                            }
                            else if (type == typeof(float))
                            {
                                float data;
                                if (float.TryParse(((string)path.value).Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out data))
                                {
                                    ReflectionExtensions.SetValue(res, o, data);
                                }
                            }
                            else if (type == typeof(double))
                            {
                                double data;
                                if (double.TryParse(((string)path.value).Replace(",", "."), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out data))
                                {
                                    ReflectionExtensions.SetValue(res, o, data);
                                }
                            }
                            else if (IsSimpleDataType(type) == true && type != typeof(Color) && type != typeof(DateTime))
                            {
                                ReflectionExtensions.SetValue(res, o, ConvertPrimitive(path.value, type));
                            }
                            else
                            {
                                ReflectionExtensions.SetValue(res, o, f);
                            }
                        }
                    }
                }
                // Returns to this object's own level after its members.
                path.step[path.level].pathStep = "";
                path.level = level = level - 1;
            }
            // The leave event for this object pops its element. At level 0, a second leave at
            // level -1 makes AsXml save or store the finished document.
            path.leave = true;

            path.key = o.GetType().Name;
            serializer(path);
            if (level == 0)
            {
                path.level = -1;
                path.key = "";
                serializer(path);
            }
            path.leave = false;

            // Only the outermost call hands back the context, which is the XmlDocument when AsXml
            // is the callback.
            if (level == 0)
            {
                return path.ctx;
            }

            return null;
        }

    }
}
