using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace CaldaRel.Topics
{
	public class TopicHelpers
	{
		/// <summary>
		/// Merges every attribute definition collection in the store and every attribute used on a
		/// topic into one name-keyed set. Each topic is then given the full set. Returns the merged
		/// definitions by name.
		/// </summary>
		public static Dictionary<string, TopicAttribute> FixTopicAttributesInStore()
		{
			// TopicAttribute should not be present on a topic level, so we move it all to topic attributes type element
			Dictionary<string, TopicAttribute> projectTopicAttributes = new Dictionary<string, TopicAttribute>();
			Dictionary<string, TopicAttribute> foundTopicAttributes = new Dictionary<string, TopicAttribute>();
			NorleniaTopicAttributeTypeCollection placeToAdd = null;
			List<NorleniaTopicAttributeTypeCollection> topicAttributeCollectionsToDelete = new List<NorleniaTopicAttributeTypeCollection>();
			List<string> toConvertToText = new List<string>();

			NorleniaTopicAttributeTypeCollection topicAttributes = VdcProject.Instance.TopicAttributes;

			foreach (IVdcObject t in VdcProject.Instance.Store)
			{
				// Find topic attributes collections and collect their content toghether.
				// Excess collections are gathered separately.
				if (t is NorleniaTopicAttributeTypeCollection)
				{
					// Every collection but the last one met is queued for deletion, yet its
					// entries are still merged, and the last one receives new definitions.
					if (placeToAdd != null)
					{
						topicAttributeCollectionsToDelete.Add(placeToAdd);
					}
					placeToAdd = t as NorleniaTopicAttributeTypeCollection;

					if (placeToAdd == null)
						break;

					foreach (TopicAttribute ta in placeToAdd)
					{
						if (ta.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Deleted))
							continue;

						// On a name clash the first definition met wins; definitions marked
						// deleted are left out.
						if (!projectTopicAttributes.ContainsKey(ta.Name)) {
							projectTopicAttributes.Add(ta.Name, ta);
						}
					}
				}
				// Go through every topic.
				// If it has its own TopicAttribute definition then move it to the common location.

				else if (t is Topic)
				{
					Topic topic = t as Topic;
					// Find all topics and their attributes and collect all the used attributes
					foreach (TopicAttribute ta in topic.Attributes)
					{
						// Only the first topic using an attribute name supplies its copied
						// definition; a later topic with another type makes it text.
						if (!foundTopicAttributes.ContainsKey(ta.Name))
						{
							if (topicAttributes.FirstOrDefault(x => x.Name == ta.Name) == null)
							{
								// Accept that there are still topic attribute values that has no corresponding definition.
								FileLogger.LogLine("Warning: Topic '" + topic.Heading + "' contains topic attribute not specified by topic attribute list: '" + ta.Name + "'");
								FileLogger.LogLine("Adding into topic attribute list.");
							}

							foundTopicAttributes.Add(ta.Name, new TopicAttribute(topic, ta));
						}
						else if (foundTopicAttributes[ta.Name].Type != ta.Type)
						{
							foundTopicAttributes[ta.Name].Type = TopicAttribute.Types.Text;
							if (!toConvertToText.Contains(ta.Name))
								toConvertToText.Add(ta.Name);
						}
					}
				}
			}

			// Create common topic attribute definition list
			foreach (TopicAttribute taFound in foundTopicAttributes.Values)
			{
				if (!projectTopicAttributes.ContainsKey(taFound.Name))
				{
					projectTopicAttributes.Add(taFound.Name, taFound);

					// This assumes the store holds at least one definition collection, or
					// placeToAdd stays null.
					placeToAdd.Add(taFound);
				}
				else
				{
					TopicAttribute taProject = projectTopicAttributes[taFound.Name];
					if (taProject != null)
					{
						// When the definition and the usage disagree on type, the definition
						// becomes Text and the stored values are converted in the loop below.
						if (taProject.Type != taFound.Type)
						{
							// Need to be handled after data conversion handled.
							if (!toConvertToText.Contains(taFound.Name))
								toConvertToText.Add(taFound.Name);

							taProject.Type = TopicAttribute.Types.Text;
						}
					}
				}

			}

			// Make sure every topic has all project topic attributes, converting values of mismatching types into text
			foreach (IVdcObject o in VdcProject.Instance.Store)
			{
				if (o is Topic)
				{
					Topic topic = o as Topic;
					if (topic != null)
					{
						// Iterates a snapshot of the merged definitions.
						foreach (var taProject in projectTopicAttributes.ToList())
						{
							// Find the attribute associated to topic
							bool bFound = topic.HasAttribute(taProject.Value.Name);
							if (!bFound)
							{
								// Add full list of attributes
								if (!taProject.Value.ObjectState.HasFlag(VdcBaseObject.ObjectStates.Deleted))
								topic.Attributes.Add(new TopicAttribute(topic, taProject.Value));
							}
							else
							{
								if (toConvertToText.Contains(taProject.Value.Name))
								{
									foreach (TopicAttribute ta in topic.Attributes)
									{
										if (ta.Name == taProject.Value.Name)
										{
											// Convert old data into Text formatted data
											switch (ta.Type)
											{
												case TopicAttribute.Types.Text:
													break;
												case TopicAttribute.Types.Date:
													// The conversion uses the current culture's default
													// format, so the resulting text depends on the
													// machine.
													ta.StringValue = ta.DateValueLocal.ToString();
													ta.Type = TopicAttribute.Types.Text;
													break;
												case TopicAttribute.Types.Number:
													ta.StringValue = ta.DoubleValue.ToString();
													ta.Type = TopicAttribute.Types.Text;
													break;
												default:
													break;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return projectTopicAttributes;

		}
	}
}
