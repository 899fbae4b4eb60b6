using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;
using System.Diagnostics;



namespace CaldaRel.Topics
{

	/// <summary>
	/// Extension helpers that align two lists of issue objects by id and copy field values between
	/// matching items, logging each difference it finds.
	/// </summary>
	public static class TopicSync
	{
		[FlagsAttribute]
		public enum BehaviorKind
		{
			None = 0,
			DontUpdateValue = 1,
			IgnoreCommentPostedValue = 2,
		};

		public enum DataPreference {
			PreferNone,
			PreferMain,
			PreferSecond,
		};

		/// <summary>
		/// Getter delegates cached per "TypeName.path" key, built lazily on first use; not guarded
		/// for concurrent access.
		/// </summary>
		static Dictionary<string, Delegate> dictTypePathToDelegate = null;

		/// <summary>
		/// Compares list with specified method and updates indicated list using the specified data preference rule.
		/// </summary>
		/// <param name="oto">Indicates the list to be updated</param>
		/// <param name="ofrom">Indicates the list to update from</param>
		/// <param name="itemType">Indicates the type of items in the lists</param>
		/// <param name="in_preferData">Speficies what list provides the correct values in case of a disparity</param>
		/// <param name="behaviorFlags">Specifies how the fields of the items are updated</param>
		/// <param name="path">Indicates the path trail where we are at the moment, in nested situations</param>
		/// <param name="bCompare">Specifies whether we are actually changing anything or we just want to report differences</param>
		/// <returns>True unless a difference was found while comparing</returns>
		/// <remarks>
		/// If no differences it simple does nothing, otherwise logic is as follows:
		///		1. Items of the updated list that have no matching id in the other list are removed when the second data is preferred (new comments are kept).
		///		2. Iterate through the items of the other list, in the same order, moving or adding the matching item in the updated list to the same position.
		///		3. Fields of matching items are compared and updated.
		///		4. When the second data is preferred, remaining items at the end of the updated list are removed.
		/// </remarks>
		public static bool CompareUpdateList(this object oto,
												  object ofrom,
												  Type itemType, 
												  DataPreference in_preferData = DataPreference.PreferNone, BehaviorKind behaviorFlags = BehaviorKind.None, string path = "", bool bCompare = false) {

			string itemId = "Id";
			string itemName = "Id";
			bool bDisplayPath = false;
			IList extraDefinitions = null;

			// When true, unmatched items are removed; comments switch it off so that comments
			// created locally are kept and logged instead.
			bool bMigrationMode = true;

			if (path == "") {
				bDisplayPath = true;
			}


			string indent = "";
			if (bCompare) {
				indent += "Compare result: ";
			} else {
				foreach (char c in path) {
					if (c == '/')
						indent += "  ";
				}
			}

			// itemName only selects what the log shows beside the id; matching always uses the Id
			// member, except for ObjectVisibility, which has none.
			switch (itemType.Name) {
				case "Viewpoint":
					itemName = "HighQualityScreenshot.Filename";
					break;
				case "TopicAttribute":
					// Topic attributes are ordered and matched against the project-wide
					// definitions, so a third list is scanned alongside the two inputs.
					extraDefinitions = VdcProject.Instance.TopicAttributes;
					break;
				case "Comment":
					itemName = "text";
					bMigrationMode = false;
					break;
				case "Topic":
					itemName = "Heading";
					break;
				case "ObjectVisibility":
					itemName = itemId = "";
					break;
				default:
					if (DevelopmentSpeedUpHelpers.IsDeveloper() && Debugger.IsAttached)
						Debugger.Break();
					break;
			}

			IList[] lists;
			if (extraDefinitions != null) {
				lists = new IList[] { (IList)oto, (IList)ofrom, extraDefinitions };
			} else {
				lists = new IList[] { (IList)oto, (IList)ofrom };
			}

			// In compare mode any count difference already settles the result, so no per-item work
			// is done.
			if (bCompare && lists[0].Count != lists[1].Count) {
				FileLogger.LogLine(indent + path + ": item count mismatch: " + lists[0].Count.ToString() + " <-> " + lists[1].Count.ToString() + " ( of type: " + itemType.Name + " )");

				return false;
			}


			// Special case where there is no id field.
			if (itemId == "") {
				// Lists without an id can only be compared position by position; updating them is
				// not supported and reports a difference.
				if (!bCompare) {
					if (DevelopmentSpeedUpHelpers.IsDeveloper() && Debugger.IsAttached)
						Debugger.Break();
					return false;
				} else {
					for (int j = 0; j<lists[0].Count; j++) {
						if (!CompareUpdateFieldsFrom(lists[0][j], lists[1][j], in_preferData, behaviorFlags, path, bCompare)) {
							return false;
						}
					}

					return true;
				}

			}

			Delegate getItemId = ReflectionExtensions.CreateGetValueFunction(itemType, itemId);
			
			Dictionary<string, object>[] dicts = new Dictionary<string, object>[lists.Length];
			for (int i = 0; i < lists.Length; ++i) {
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dicts[i] = dict;
				IList l = lists[i];
				if (l != null) {
					for (int j = 0; j < l.Count; ++j) {
						// Ids are matched case-insensitively by upper-casing them; a null id would
						// throw here.
						string id = ((string)getItemId.DynamicInvoke(l[j])).ToUpper();
						// On a duplicate id only the first item is indexed, so later copies are
						// never found by id.
						if (!dict.ContainsKey(id)) {
							dict[id] = l[j];
						} else {
							if (bCompare) {
								FileLogger.LogLine(indent + path + ": Duplicate id's in list.");
								return false;
							}
							else {
								// This is an error on the client that should not happen, but if data already transferred from the other side in bad state, what can we do. We are not clearing it out, but doing our best that it works.

								if (ofrom != null && DevelopmentSpeedUpHelpers.IsDeveloper() && Debugger.IsAttached)
									Debugger.Break();
							}
						}
					}
				}
			}

			Dictionary<string, object> dictTo = dicts[0];
			Dictionary<string, object> dictFrom = dicts[1];
			IList lTo = lists[0];
			IList lFrom = lists[1];
			// For topic attributes the project definitions drive both order and membership;
			// otherwise the source list does.
			IList extraFrom = (extraDefinitions == null) ? lFrom : lists[2];
			Dictionary<string, object> preferredFrom = (extraDefinitions == null) ? dictFrom : dicts[2];

			// Remove items that do not exist on the other side, when the other side is preferred.
			for (int i = 0; i < lTo.Count; i++) {
				string id = ((string)getItemId.DynamicInvoke(lTo[i])).ToUpper();
				string itemIdStr = "";

				VdcBaseObject bobjTo = lTo[i] as VdcBaseObject;
				bool bRemove = false;
				// Removal is judged against the preferred list, which for attributes is the
				// project definition list and not the source list.
				if (!preferredFrom.ContainsKey(id)) {
					if (bCompare) {
						FileLogger.LogLine(indent + path + ": No item with id: " + id);
						return false;
					}

					if (in_preferData == DataPreference.PreferSecond) {
						bRemove = true;
					}
				}

				if (bRemove) {
					if (!bDisplayPath) {
						bDisplayPath = true;
						FileLogger.LogLine(new object[] { indent + path + ":" });
					}

					if (FileLogger.IsLogEnabled()) {
						itemIdStr = itemType.Name;
						if (itemId != itemName) {
							itemIdStr += " '" + GetValueByPath<string>(lTo[i], itemName) + "' (" + id + ")";
						} else {
							itemIdStr += " " + id;
						}
					}

					if (bobjTo != null && bobjTo.IsMarkedForDeletion()) {
						itemIdStr += " [deleted]";
					}

					if (bMigrationMode) {
						FileLogger.LogLine(new object[] { indent + "  removing " + itemIdStr });
						dictTo.Remove(id);
						lTo.RemoveAt(i);
						// Step back so the item that moved into slot i after RemoveAt is not
						// skipped.
						i--;
					} else {
						FileLogger.LogLine(new object[] { indent + "  keeping new item: " + itemIdStr });
					}
				}
			}

			int iTo = 0;

			MemberInfo f_Modified = itemType.GetFieldOrProperty("Modified", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			// iFrom walks the driving list while iTo tracks the same slot in the target, so after
			// the loop the first iFrom entries of the target mirror it.
			int iFrom = 0;
			for (; iFrom < extraFrom.Count; iFrom++) {
				string strIdTo = "?";
				var preferredData = in_preferData;
				// Once the target is shorter than the cursor, "?" stands in for its id and forces
				// the add path below.
				if (lTo.Count > iTo) {
					strIdTo = ((string)getItemId.DynamicInvoke(lTo[iTo])).ToUpper();
				}
				string strIdFrom = ((string)getItemId.DynamicInvoke(extraFrom[iFrom])).ToUpper();

				string itemIdStr = "";

				VdcBaseObject bobjFrom = null;
				VdcBaseObject bobjTo = null;

				DateTime dtModifiedFrom = DateTime.MinValue;

				// For topics the newer side is chosen per item by GenCount, with ties going to the
				// local copy.
				if (itemType.Name == "Topic") {
					if (dictFrom.ContainsKey(strIdFrom)) {
						bobjFrom = dictFrom[strIdFrom] as VdcBaseObject;
					}
					if (dictTo.ContainsKey(strIdFrom)) {
						bobjTo = dictTo[strIdFrom] as VdcBaseObject;
					}
				}

				if (bobjFrom != null && bobjTo != null)
				{
					if (bobjTo.GenCount >= bobjFrom.GenCount)
					{
						preferredData = DataPreference.PreferMain;
					}
					else
					{
						preferredData = DataPreference.PreferSecond;
					}
				}
				else if (f_Modified != null && dictFrom.ContainsKey(strIdFrom) && dictTo.ContainsKey(strIdFrom)) {

					dtModifiedFrom = (DateTime)f_Modified.GetValue(dictFrom[strIdFrom]);
					DateTime dtModifiedTo = (DateTime)f_Modified.GetValue(dictTo[strIdFrom]);

					if (dtModifiedTo > dtModifiedFrom) {
						preferredData = DataPreference.PreferMain;
					}
					if (dtModifiedTo < dtModifiedFrom) {
						preferredData = DataPreference.PreferSecond;
					}
				}

				if (FileLogger.IsLogEnabled()) {
					itemIdStr = itemType.Name;
					if (itemId != itemName) {
						itemIdStr += " '" + GetValueByPath<string>(lFrom[iFrom], itemName) + "' (" + DisplayNameLoggable(itemType.Name, strIdFrom) + ")";
					} else {
						itemIdStr += " " + DisplayNameLoggable(itemType.Name, strIdFrom);
					}
				}

				object itemFrom;


				string extraInfo = "";
				if (extraDefinitions == null) {
					// We can use the id specified on the client side
					itemFrom = lFrom[iFrom];
				} else {
					if (dictFrom.ContainsKey(strIdFrom)) {
						itemFrom = dictFrom[strIdFrom];
						extraInfo = " (From server list)";
					} else {
						itemFrom = extraFrom[iFrom];
						extraInfo = " (From default topic attribute list)";
					}
				}


				bool bItemOk = true;

				if (strIdTo != strIdFrom)
				{
					if (bCompare) {
						FileLogger.LogLine(new object[] { indent + path + ": At " + iFrom.ToString() + " items differ: " + strIdTo + " <-> " + strIdFrom });
						return false;
					}

					// A known item is moved into slot iTo rather than cloned, so references held
					// elsewhere stay valid.
					if (dictTo.ContainsKey(strIdFrom)) {
						// Item exist, just move it into position
						int iPos = lTo.IndexOf(dictTo[strIdFrom]);
						lTo.RemoveAt(iPos);
						lTo.Insert(iTo, dictTo[strIdFrom]);
					} else {
						// Item does not exist, needs to be added
						if (!bDisplayPath) {
							bDisplayPath = true;
							FileLogger.LogLine(new object[] { indent + path + ":" });
						}
						FileLogger.LogLine(new object[] { indent + "  adding " + itemIdStr + extraInfo });

						Topic newTopic = null;

						if (lFrom != null) {
							newTopic = itemFrom as Topic;
						}

						if (newTopic != null)
						{
							// A new topic is deep-cloned and its attributes aligned to the project
							// definitions without touching their values. Each attribute's owner is
							// then pointed at the clone so none points back at the source topic.
							Topic clonedTopic = (Topic)newTopic.DeepClone();
							CompareUpdateList(clonedTopic.Attributes, null, typeof(TopicAttribute), DataPreference.PreferSecond, BehaviorKind.DontUpdateValue, "", false);
							foreach (var ta1 in clonedTopic.Attributes)
							{ ta1._owner = clonedTopic; }
							clonedTopic.ObjectState = newTopic.ObjectState;
							lTo.Insert(iTo, clonedTopic);
						}
						else
						{
							lTo.Insert(iTo, itemFrom.DeepClone());
						}

						// A freshly cloned item already equals its source, so the field comparison
						// is skipped for it.
						bItemOk = false;
					}
				}

				if (bItemOk) {
					string itemPath = path;
					if (itemPath.Length > 0) {
						itemPath += " / ";
					}
					itemPath += itemIdStr + extraInfo;

					if (!CompareUpdateFieldsFrom(lTo[iTo], itemFrom, preferredData, behaviorFlags, itemPath, bCompare)) {
						return false;
					}
				}
				// iTo advances for every driving entry, whether it was matched, moved or added.
				iTo++;
			}


			// Last part needs to be handled only when preferring second data. Otherwise it will just stay as is, and eventually propagate to other side.
			if (in_preferData == DataPreference.PreferSecond) {
				// Anything left past iFrom has no counterpart in the driving list. For comments it
				// is kept, which stops iFrom from advancing past the list end.
				for (; iFrom < lTo.Count; iFrom++) {
					if (!bDisplayPath) {
						bDisplayPath = true;
						FileLogger.LogLine(new object[] { indent + path + ":" });
					}

					if (bMigrationMode) {
						FileLogger.LogLine(new object[] { indent + "  removing " + GetShortName(lTo[iFrom]) });
						lTo.RemoveAt(iFrom);
						iFrom--;
					} else {
						FileLogger.LogLine(new object[] { indent + "  keeping new item: " + GetShortName(lTo[iFrom]) });
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reports only: compare mode returns false at the first difference and changes nothing.
		/// </summary>
		public static bool CompareWith(this object to, object from) {
			return CompareUpdateFieldsFrom(to, from, DataPreference.PreferNone, BehaviorKind.None, GetShortName(to), true);
		}

		/// <summary>
		/// Returns -1 when nothing matches.
		/// </summary>
		public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate) {
			int num = 0;
			foreach (T item in source) {
				if (predicate(item)) {
					return num;
				}

				num++;
			}
			return -1;
		}

		public static bool CompareUpdateFieldsFrom(object to, object from, DataPreference preferData = DataPreference.PreferNone, BehaviorKind behaviorFlags = BehaviorKind.None, string path = "", bool bCompare = false)
		{
			bool bDisplayPath = false;

			string fromtype = from.GetType().Name;

			MemberInfo[] memberInfos = from.GetType().GetFieldsAndProperties(BindingFlags.Public | BindingFlags.Instance);

			if (bCompare)
				preferData = DataPreference.PreferNone;

			string indent = "";
			if (bCompare) {
				indent += "Compare result: ";
			} else {
				foreach (char c in path) {
					if (c == '/')
						indent += "  ";
				}
			}

			if (bCompare) {
				// In compare mode Modified is moved to the end, so a real field difference gets
				// reported before the timestamp that merely follows from it.
				int i = memberInfos.IndexOf(x => x.Name == "Modified");
				if (i != -1) {
					var t = memberInfos[i];
					memberInfos[i] = memberInfos[memberInfos.Length - 1];
					memberInfos[memberInfos.Length - 1] = t;
				}
			}

			MemberInfo owner = null;

			if (!bCompare) {
				owner = memberInfos.Where(x => x.Name == "_owner" || x.Name == "parent").FirstOrDefault();
			}

			object ownerValue = null;
			// The back-reference is detached for the duration of the update and restored at the
			// end, so the walk does not climb back into the parent. An early false return leaves
			// it cleared.
			if (!bCompare && owner != null) {
				// Switching owner off while comparing und updating fields
				ownerValue = owner.GetValue(to);
				owner.SetValue(to, null);
			}

			// Migration is handled in 2 stages. Make sure that lists are handled later, so that full object construct is available for resolving.
			for (int pass = 0; pass < ((bCompare) ? 1 : 2); ++pass) {
				foreach (MemberInfo f in memberInfos) {
					bool bList = f.GetUnderlyingType().IsList();
					if (!bList) {
						if (f is PropertyInfo) {
							PropertyInfo pi = (PropertyInfo)f;
							// Read-only properties are skipped, but list properties are walked
							// even without a setter because they are changed in place.
							if (pi.GetSetMethod() == null) {
								// Skip items that the object itself generates
								continue;
							}
						}
					}

					if (f.GetCustomAttribute<XmlIgnoreAttribute>() != null)
					{
						continue;
					}

					if (f.Name == "VersionId")
					{
						continue;
					}


					// For attributes creationDate is never synced. With DontUpdateValue, Modified
					// and every member whose name contains "Value" are also left alone.
					if (fromtype == "TopicAttribute" && (f.Name == "creationDate" || (((behaviorFlags & BehaviorKind.DontUpdateValue) != 0) && (f.Name == "Modified" || f.Name.Contains(("Value"))))))
					{
						continue;
					}
					
					if (((behaviorFlags & BehaviorKind.IgnoreCommentPostedValue) != 0) && (fromtype == "Comment" && (f.Name == "Posted")))
					{
						continue;
					}

					var valueFrom = f.GetValue(from);
					var valueTo = f.GetValue(to);

					// Default is just a value comparison
					bool bValue = !bList;
					Type fromArgumentType = null;
					if (bList) {
						fromArgumentType = f.GetUnderlyingType().GetGenericArguments()[0];
						// ObjectVisibility lists have no id, so they are treated as one value and
						// only compared, never merged.
						bValue = f.GetUnderlyingType().GetGenericArguments()[0].Name == "ObjectVisibility";
					}

					if (!bValue) {
						if (bCompare || pass == 1) {
							string itemPath = path;
							if (itemPath.Length > 0) {
								itemPath += " / ";
							}
							itemPath += f.Name;

							if (!CompareUpdateList(valueTo, valueFrom, fromArgumentType, preferData, behaviorFlags, itemPath, bCompare)) {
								return false;
							}
						}
					}
					else {
						if (bCompare || pass == 0) {
							bool bSame = false;
							if (!bList) {
								bSame = object.Equals(valueFrom, valueTo);
							} else {
								bSame = CompareUpdateList(valueTo, valueFrom, fromArgumentType, preferData, behaviorFlags, path, true);
								if (bCompare && bSame == false)
								{
									return false;
								}
							}

							// Modified and Deleted state bits are masked out only when comparing,
							// so a change in those bits alone still gets copied during an update.
							if (!bSame && f.GetUnderlyingType().Name == "ObjectStates" && f.Name == "ObjectState") { 
								// Removing all bit flags that do not really represent changes that would show to the actual user.
								const VdcBaseObject.ObjectStates STATE_FLAGS_TO_IGNORE = (VdcBaseObject.ObjectStates.Dirty | VdcBaseObject.ObjectStates.Deleted);
								if (bCompare) {
									var xf = (VdcBaseObject.ObjectStates)valueFrom;
									var xt = (VdcBaseObject.ObjectStates)valueTo;

									var vf = xf & ~STATE_FLAGS_TO_IGNORE;
									var vt = xt & ~STATE_FLAGS_TO_IGNORE;

									bSame = object.Equals(vf, vt);
								}
							}

							if (!bSame) {
								bool bPushDifferenceToOtherEnd = (preferData == DataPreference.PreferSecond);

								// GenCount is always taken from the source, whatever the
								// preference.
								if (f.Name == "GenCount") {
									bPushDifferenceToOtherEnd = true;
								}

								string info = "";
								if (!bCompare && !bPushDifferenceToOtherEnd) {
									info = " (No change on client, will be pushed to server)";
								}

								if (FileLogger.IsLogEnabled()) {
									if (!bDisplayPath) {
										bDisplayPath = true;
										FileLogger.LogLine(new object[] { indent + path + ":" });
									}
									
									string strTo;
									if (valueTo == null) {
										strTo = "(null)";
									} else {
										strTo = valueTo.ToString();
									}
									string strFrom;
									if (valueFrom == null) {
										strFrom = "(null)";
									} else {
										strFrom = valueFrom.ToString();
									}

									// Long values are logged as 20 characters from the first
									// differing position. For example, two 100-character strings
									// that differ at index 70 log "(At pos: 70) " plus up to 20
									// characters each.
									if (strTo.Length > 60 || strFrom.Length > 60) {
										for (int i = 0; i < Math.Min(strTo.Length, strFrom.Length); ++i) {
											if (strTo[i] != strFrom[i]) {
												strTo = "(At pos: " + i.ToString() + ") " + strTo.Substring(i, Math.Min(20, strTo.Length - i));
												strFrom = "(At pos: " + i.ToString() + ") " + strFrom.Substring(i, Math.Min(20, strFrom.Length - i));
												break;
											}
										}
									}

									// Topic Modified stamps are blanked in comparison-friendly
									// logs so that runs give identical output.
									if (fromtype == "Topic" && f.Name == "Modified" && FileLogger.bLogSuitableForComparison)
									{
										strTo = strFrom = "";
									}

									if (strTo == strFrom) {
										FileLogger.LogLine(new object[] { indent + "  '" + f.Name + "' changed" + info });
									} else {
										FileLogger.LogLine(new object[] { indent + "  '" + f.Name + "' changed from '" + strTo + "' to '" + strFrom + "'" + info });
									}
								}
								if (bCompare) {
									return false;
								}

								if (bPushDifferenceToOtherEnd) {
									f.SetValue(to, valueFrom);
								}
							}
						}
					}
				}
			}

			if (!bCompare && owner != null) {
				owner.SetValue(to, ownerValue);
			}

			// Topics have additional requirements wrt list handling.
			if (!bCompare && to.GetType().Name == "Topic") {
				((Topic)to).SortComments();
				foreach (var ta in ((Topic)to).Attributes)
					ta._owner = (Topic)to;
				if (from != null && preferData == DataPreference.PreferSecond) {
					((Topic)to).Modified = ((Topic)from).Modified;
				}
			}
			return true;
		}

		private static T GetValueByPath<T>(object o, string path) where T : class
		{
			if (dictTypePathToDelegate == null) {
				dictTypePathToDelegate = new Dictionary<string, Delegate>();
			}
			Type t = o.GetType();
			string key = t.Name + "." + path;
			if (!dictTypePathToDelegate.ContainsKey(key)) {
				dictTypePathToDelegate[key] = t.CreateGetValueFunction(path);
			}

			// Any failure while resolving the path, such as a null in the middle, logs as null
			// rather than throwing.
			try {
				return (T)dictTypePathToDelegate[key].DynamicInvoke(new object[] { o });
			} catch {
				return null;
			}
		}


		/// <summary>
		/// In comparison-friendly logs the first 16 characters of a topic id are masked; ids
		/// shorter than 16 characters throw.
		/// </summary>
		private static string DisplayNameLoggable(string typeNameShort, string id)
		{
			if (typeNameShort == "Topic") {
				if (FileLogger.bLogSuitableForComparison)
					return "xxxxxxxxxxxxxxxx" + id.Substring(16);
			}
			return id;
		}

		/// <summary>
		/// Non-detailed topic names mask the first 16 id characters in the same way.
		/// </summary>
		public static string GetShortName(this object o, bool bDisplayDetailedInfo = false) {
			if (o == null)
				return "";
			if (o is Topic) {
				Topic t = (Topic)o;
				string s;

				if (bDisplayDetailedInfo) {
					s = "topic '" + t.Heading + "' (" + t.Id + ")";
				} else {
					s = "topic '" + t.Heading + "' (xxxxxxxxxxxxxxxx" + t.Id.Substring(16) + ")";
				}

				if (t.IsMarkedForDeletion()) {
					s += " [deleted]";
				}
				return s;

			}
			if (o is VdcModuleCollaboration.TopicInfo) {
				VdcModuleCollaboration.TopicInfo t = (VdcModuleCollaboration.TopicInfo)o;
				string s;
				if (bDisplayDetailedInfo) {
					s = "topic '" + t.heading + "' (" + t.id + ")";
				} else {
					s = "topic '" + t.heading + "' (xxxxxxxxxxxxxxxx" + t.id.Substring(16) + ")";
				}
				return s;

			}
			if (o is Viewpoint) {
				Viewpoint v = (Viewpoint)o;
				if (v.HighQualityScreenshot != null) {
					return "viewpoint " + v.HighQualityScreenshot.Filename;
				} else {
					return "viewpoint <" + v.Id + ">";
				}

			}
			if (o is Comment) {
				Comment c = (Comment)o;

				return "comment '" + c.Text + "' (" + c.Id + ")";

			}
			return o.ToString();
		}
	}
}
