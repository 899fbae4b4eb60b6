using System;
using System.Xml;

namespace ZenraFen
{
	/// <summary>
	/// Some extensions for XmlDocument
	/// </summary>
	public static class XmlDocumentEx
	{
		/// <summary>
		/// Transform the object into its xml representation and have its fragments appended to self
		/// </summary>
		/// <param name="doc">XmlDocument to be extended</param>
		/// <param name="o2import">Object to import into XmlDocument</param>
		public static void AppendObject(this XmlDocument doc, object o2import)
		{
			// Store into xml
			XmlDocument imported = (XmlDocument)GenericsSerializer.SaveXml(null, o2import);
			// Each top-level node is deep-copied into doc and appended under its root element.
			// This needs doc to already have a document element.
			foreach (XmlNode node in imported.ChildNodes)
			{
				//import node
				doc.DocumentElement.AppendChild(doc.ImportNode(node, true));
			}
		}
	}
}
