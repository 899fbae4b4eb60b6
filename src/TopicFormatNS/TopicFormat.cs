using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace TopicFormatNS
{
	[DebuggerDisplay("EnumValueInfo(enumName = {enumName}, color = {color} )")]
	public class EnumValueInfo
	{
		public string enumName;
		public string old_enumName;
		public string color;
	}

	[DebuggerDisplay("TopicAttributeFormat(columnName = {columnName}, type = {columnType} )")]
	public class TopicAttributeFormat
	{
		public string columnName;
		public string old_columnName;
		public string columnType;
		public string old_columnType;
		public List<EnumValueInfo> valueEnums;

		public bool UseForMarkers;


		public CaldaRel.Topics.TopicAttribute.Types getType()
		{
			// Throws if columnType is not a name of Types.
			return (CaldaRel.Topics.TopicAttribute.Types)Enum.Parse(typeof(CaldaRel.Topics.TopicAttribute.Types), columnType);
		}

		// this attribute is deleted ?
		public bool IsDeleted() { return columnName.Length == 0; }

		// this attribute was renamed or retyped ?
		public bool IsRenamedOrRetyped() 
		{
			// A name or type that is empty on either side never counts as a change, and a missing
			// old value counts as empty. The new values must be non-null here.
			bool bRenamed = (!string.IsNullOrEmpty(old_columnName) && columnName.Length != 0 && old_columnName != columnName);
			bool bRetyped = (!string.IsNullOrEmpty(old_columnType) && columnType.Length != 0 && old_columnType != columnType);
			return bRenamed || bRetyped;
		}
	}

	public class TopicFormat
	{
		public List<TopicAttributeFormat> topicAttributeFormat = new List<TopicAttributeFormat>();
		public void ResetOldValues()
		{
			foreach (TopicAttributeFormat a in topicAttributeFormat)
			{
				a.old_columnName = null;
				a.old_columnType = null;
				// valueEnums must be non-null for every attribute.
				foreach (EnumValueInfo e in a.valueEnums)
				{
					e.old_enumName = null;
				}
			}
		}
		public TopicAttributeFormat Find(CaldaRel.Topics.TopicAttribute ta)
		{
			// Both name and type must match. Returns null when no entry does.
			return topicAttributeFormat.Where(x => x.columnName == ta.Name && x.columnType == ta.Type.ToString()).FirstOrDefault();
		}
	}
}
