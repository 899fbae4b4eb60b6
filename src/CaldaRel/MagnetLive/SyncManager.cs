/*
 * Keeps the project's topics in step with a remote topic service by polling on a WinForms timer.
 * Local edits are recorded in add, delete and update sets through TopicAdded, TopicRemoved and
 * TopicModified. Each tick, if the project has a QR code and topic sync is enabled, DoSyncAsync
 * may first pull remote topics: it adopts a differing remote attribute format, merges the remote
 * topics into the store and prunes the queues. It then pushes the queued adds, deletes and
 * updates, dropping each topic from its set only when its remote call succeeds. Start must run
 * before Stop, because Stop uses the timer that Start creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TopicFormatNS;
using CaldaRel.Topics;
using Newtonsoft.Json;
using Timer = System.Windows.Forms.Timer;
using System.Runtime.InteropServices;

namespace CaldaRel.MagnetLive
{
	public class SyncManager
	{
		/// <summary>
		/// Called without an argument to read the project's current topic format as XML; a blank
		/// result makes UpdateAttributesStructureIfNeeded change nothing.
		/// </summary>
		[DllImport("3dview.dll")]
		[return: MarshalAs(UnmanagedType.BStr)]
		private static extern string getTopicFormat([MarshalAs(UnmanagedType.BStr)]string fileToLoad = null);

		/// <summary>
		/// Applies a topic format given as XML; the project format and attribute list are changed
		/// only when this returns true.
		/// </summary>
		[DllImport("3dview.dll")]
		private static extern bool setTopicFormat([MarshalAs(UnmanagedType.BStr)]string xmlData, [MarshalAs(UnmanagedType.BStr)]ref string errorInfo);

		/// <summary>
		/// Timer period in milliseconds; TimerOnTick also requires at least PollInterval - 600 =
		/// 2400 ms since lastPoll before it syncs.
		/// </summary>
		private const int PollInterval = 3000;

		private Timer timer;
		private DateTime lastPoll = DateTime.Now;

		/// <summary>
		/// Set by TopicFormatChanged; while true, DoSyncAsync skips the pull and only pushes.
		/// </summary>
		private bool topicStructureUpdatedLocally = false;

		/// <summary>
		/// Being HashSets, these keep each topic once however often it is queued; entries leave
		/// after a successful remote call, a prune in UpdateLocalQueues, or a store Reset.
		/// </summary>
		private readonly HashSet<Topic> topicsToAdd = new HashSet<Topic>();
		private readonly HashSet<Topic> topicsToDelete = new HashSet<Topic>();
		private readonly HashSet<Topic> topicsToUpdate = new HashSet<Topic>();

		public SyncManager()
		{
		}

		public void Start()
		{
			timer = new Timer { Interval = PollInterval };
			timer.Tick += TimerOnTick;
			timer.Start();

			// A Reset of the store empties all three queues (see StoreOnListChanged).
			VdcProject.Instance.Store.ListChanged += StoreOnListChanged;
		}

		public void Stop()
		{
			timer.Tick -= TimerOnTick;
			timer.Stop();

			VdcProject.Instance.Store.ListChanged -= StoreOnListChanged;
		}

		public void TopicAdded(Topic topic)
		{
			topicsToAdd.Add(topic);
		}

		public void TopicRemoved(Topic topic)
		{
			// A removed topic no longer needs adding or updating remotely, only deleting.
			topicsToAdd.Remove(topic);
			topicsToUpdate.Remove(topic);

			topicsToDelete.Add(topic);
		}

		public void TopicModified(Topic topic)
		{
			topicsToUpdate.Add(topic);
			// The UTC stamp feeds the Modified comparison in UpdateLocalTopics, so a remote copy
			// replaces this topic only if its own Modified is later.
			topic.UpdateModified(DateTime.UtcNow);
		}

		public void TopicFormatChanged()
		{
			// Every topic is queued, and the pull stays suspended until the update set has been
			// emptied.
			topicStructureUpdatedLocally = true;

			foreach (var topic in VdcProject.Instance.Topics)
			{
				TopicModified(topic);
			}
		}

		private async void TimerOnTick(object sender, EventArgs eventArgs)
		{
			var timeDiff = DateTime.Now - lastPoll;
			// If the clock moved backwards, lastPoll is reset, so the difference becomes about
			// zero and this tick does no sync.
			if (timeDiff.TotalSeconds < 0)
			{
				lastPoll = DateTime.Now;
			}

			timeDiff = DateTime.Now - lastPoll;
			// The 600 ms margin lets slightly early ticks through: a tick 2500 ms after lastPoll
			// syncs, one at 2000 ms does not. The timer is stopped so that no new tick starts a
			// second sync while DoSyncAsync is awaited.
			if (timeDiff.TotalMilliseconds >= PollInterval - 600)
			{
				((Timer)sender).Stop();
				// Without a QR code or with sync disabled, nothing is sent; lastPoll still
				// advances and polling resumes.
				if (string.IsNullOrWhiteSpace(VdcProject.Instance.MagnetLiveProjectInfo.QrCode) || !VdcProject.Instance.MagnetLiveProjectInfo.EnabledTopicsSync)
				{
					lastPoll = DateTime.Now;
					((Timer)sender).Start();

					return;
				}

				await DoSyncAsync();

				lastPoll = DateTime.Now;
				((Timer)sender).Start();

				// After each sync, every topic that has a marker is passed to
				// ManagedCppSync.GetSet at update level All.
				foreach (var topic in VdcProject.Instance.Topics)
				{
					if (topic.marker != null)
					{
						ManagedCppSync.GetSet(topic, false, (int)Topic.ETopicUpdateLevel.All);
					}
				}
			}
		}

		private async Task DoSyncAsync()
		{
			try
			{
				// After a local format change the pull is skipped, so remote topics with the old
				// layout cannot overwrite topics that are about to be pushed with the new one. The
				// flag is cleared only after every queued update has been pushed.
				if (!topicStructureUpdatedLocally)
				{
					// A duplicate key here would make ToDictionary throw; the catch below then
					// skips the whole pull, but the push still runs.
					var topicsWithFormat = (await TopicSync.GetAllTopicsAsync(VdcProject.Instance.MagnetLiveProjectInfo.QrCode)).ToDictionary(keyValue => keyValue.Key, keyValue => keyValue.Value);
					var topicsArray = topicsWithFormat.Select(keyValue => keyValue.Key).ToArray();
					// Null formats are dropped before the comparison, which reads their attribute
					// lists.
					var topicFormatsArray = topicsWithFormat.Select(keyValue => keyValue.Value).Where(format => format != null).ToArray();
					UpdateAttributesStructureIfNeeded(topicFormatsArray);

					UpdateLocalTopics(topicsArray);
					// Runs after the merge, so queued deletes and updates for topics the remote no
					// longer has are dropped.
					UpdateLocalQueues(topicsArray);
				}
			}
			catch (Exception)
			{ }

			//copy the queues to arrays because syncing a topic
			//removes it from its original set
			var topicsToAddArray = topicsToAdd.ToArray();
			var topicsToDeleteArray = topicsToDelete.ToArray();
			var topicsToUpdateArray = topicsToUpdate.ToArray();

			// Queues are pushed in the order adds, deletes, updates, one awaited call at a time; a
			// failed call leaves its topic queued for the next tick.
			foreach (var topicToAdd in topicsToAddArray)
			{
				await TryToAddRemoteTopicAsync(topicToAdd);
			}

			foreach (var topicToDelete in topicsToDeleteArray)
			{
				await TryToDeleteRemoteTopicAsync(topicToDelete);
			}

			foreach (var topicToUpdate in topicsToUpdateArray)
			{
				await TryToUpdateRemoteTopicAsync(topicToUpdate);
			}

			if (topicsToUpdate.Count == 0)
				topicStructureUpdatedLocally = false;
		}

		/// <summary>
		/// Among remote formats that differ from the project's, adopts the one with the most
		/// attributes; ties keep the first seen. Example: the project has 3 attributes and the
		/// remote formats are an identical 3, a differing 4 and a differing 5, so the 5 is adopted.
		/// </summary>
		private void UpdateAttributesStructureIfNeeded(TopicFormat[] topicFormats)
		{
			var currentProjectTopicFormat = getTopicFormat();
			if (string.IsNullOrWhiteSpace(currentProjectTopicFormat))
			{
				return;
			}

			TopicFormat currentTopicFormat;
			try
			{
				currentTopicFormat = (TopicFormat)ZenraFen.GenericsSerializer.FromXmlString(currentProjectTopicFormat, typeof(TopicFormat));
			}
			catch
			{
				return;
			}

			// Starting at -1 lets a differing format with zero attributes still be chosen.
			var maxAttributesCount = -1;
			TopicFormat obsoleteFormat = null;
			foreach (var topicFormat in topicFormats)
			{
				if (IsTopicAttributeStructureObsolete(currentTopicFormat, topicFormat) &&
					topicFormat.topicAttributeFormat.Count > maxAttributesCount)
				{
					maxAttributesCount = topicFormat.topicAttributeFormat.Count;
					obsoleteFormat = topicFormat;
				}
			}

			if (obsoleteFormat == null)
			{
				return;
			}

			UpdateTopicStructureFromTopicFormat(obsoleteFormat);
			UpdateAllTopicByTopicFormat();
			VdcProject.Instance.TopicAttributes.TopicFormatUpdated();
		}

		private void UpdateAllTopicByTopicFormat()
		{
			foreach (var topic in VdcProject.Instance.Topics)
			{
				// Each topic's attributes go through CompareUpdateList with a null second list,
				// PreferSecond and DontUpdateValue, and the topic is queued so the reshaped
				// attributes are pushed.
				CaldaRel.Topics.TopicSync.CompareUpdateList(topic.Attributes, null, typeof(TopicAttribute), 
					CaldaRel.Topics.TopicSync.DataPreference.PreferSecond, CaldaRel.Topics.TopicSync.BehaviorKind.DontUpdateValue, "", false);
				topicsToUpdate.Add(topic);
			}
			VdcProject.Instance.RequestUiUpdate();
		}

		/// <summary>
		/// The formats count as different when their attribute counts differ, or when any attribute
		/// of the first has no match in the second by name, type text, UseForMarkers and equal enum
		/// lists. Attribute order is ignored, but enum order is not.
		/// </summary>
		private bool IsTopicAttributeStructureObsolete(TopicFormat topicFormat, TopicFormat topicFormatToCheck)
		{
			if (topicFormat.topicAttributeFormat.Count != topicFormatToCheck.topicAttributeFormat.Count)
			{
				return true;
			}

			foreach (var formatAttr in topicFormat.topicAttributeFormat)
			{
				if (!topicFormatToCheck.topicAttributeFormat.Any(formatToCheckAttr => 
					formatAttr.columnName == formatToCheckAttr.columnName &&
					formatAttr.columnType == formatToCheckAttr.columnType.ToString() &&
					formatAttr.UseForMarkers == formatToCheckAttr.UseForMarkers &&
					!IsValueEnumsObsolete(formatAttr.valueEnums, formatToCheckAttr.valueEnums)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compares entries position by position on name and colour, so [A, B] against [B, A]
		/// counts as changed. If either list is null, the result is reference inequality: two nulls
		/// are equal, and a single null counts as changed.
		/// </summary>
		private bool IsValueEnumsObsolete(List<EnumValueInfo> enumList, List<EnumValueInfo> enumListToCheck)
		{
			if (enumList != null && enumListToCheck != null)
			{
				if (enumList.Count != enumListToCheck.Count)
				{
					return true;
				}

				for (var i = 0; i < enumList.Count; i++)
				{
					if (enumList[i].enumName != enumListToCheck[i].enumName ||
						enumList[i].color != enumListToCheck[i].color)
					{
						return true;
					}
				}

				return false;
			}

			return enumList != enumListToCheck;
		}

		private void UpdateTopicStructureFromTopicFormat(TopicFormat topicFormatToUpdateBy)
		{
			var outMess = string.Empty;
			if (setTopicFormat(ZenraFen.GenericsSerializer.ToXmlString(topicFormatToUpdateBy, true), ref outMess))
			{
				VdcProject.Instance.TopicFormat = topicFormatToUpdateBy;
				SyncTopicAttributes(topicFormatToUpdateBy);
			}
		}

		private void SyncTopicAttributes(TopicFormat topicFormat)
		{
			// ToList takes a snapshot because the loop removes from TopicAttributes. Matching is
			// by name plus type text; an unparseable type is added as Text.
			foreach (var topicAttr in VdcProject.Instance.TopicAttributes.ToList())
			{
				if (!topicFormat.topicAttributeFormat.Any(topicFormatAttr => topicAttr.Name == topicFormatAttr.columnName && topicAttr.Type.ToString() == topicFormatAttr.columnType))
				{
					VdcProject.Instance.TopicAttributes.Remove(topicAttr);
				}
			}

			foreach (var topicFormatAttr in topicFormat.topicAttributeFormat)
			{
				if (!VdcProject.Instance.TopicAttributes.Any(topicAttr => topicAttr.Name == topicFormatAttr.columnName && topicAttr.Type.ToString() == topicFormatAttr.columnType))
				{
					TopicAttribute.Types columnType;
					if (!Enum.TryParse(topicFormatAttr.columnType, out columnType))
					{
						columnType = TopicAttribute.Types.Text;
					}

					VdcProject.Instance.TopicAttributes.Add2(new TopicAttribute
					{
						creationDate = DateTime.UtcNow,
						Type = columnType,
						Name = topicFormatAttr.columnName,
					});
				}
			}
		}

		/// <summary>
		/// Remote topics are matched to local ones by Id, and those queued for local deletion are
		/// skipped. New topics are added with their snapshots saved, and newer remote copies
		/// replace local ones after the removal pass.
		/// </summary>
		private void UpdateLocalTopics(Topic[] topics)
		{
			var originalTopics = VdcProject.Instance.Topics;
			var localTopicsToUpdate = new Dictionary<Topic, Topic>();

			// add missing topics and update the newer ones
			foreach (var topic in topics)
			{
				var originalTopic = originalTopics.FirstOrDefault(t => t.Id == topic.Id);
				if (topicsToDelete.Any(t => t.Id == topic.Id))
				{
					continue;
				}

				if (originalTopic == null)
				{
					VdcProject.Instance.Store.Add(topic);
					UpdateSnapshotsForTopic(topic);
				}
				else if (originalTopic.Modified < topic.Modified)
				{
					// Two remote topics with the same Id would make Add throw, which aborts the
					// pull through the catch in DoSyncAsync.
					localTopicsToUpdate.Add(originalTopic, topic);
				}
			}

			// Topics not yet pushed are excluded, so a new local topic is not removed just because
			// the remote does not have it yet.
			foreach (var localTopic in VdcProject.Instance.Topics.Except(topicsToAdd))
			{
				if (topics.FirstOrDefault(t => t.Id == localTopic.Id) == null)
				{
					VdcProject.Instance.Store.Remove(localTopic);
					localTopic.Dispose();
				}
			}

			foreach (var localTopicToUpdate in localTopicsToUpdate)
			{
				UpdateLocalTopicWithRemote(localTopicToUpdate.Key, localTopicToUpdate.Value);
			}
		}

		/// <summary>
		/// Matching here uses LiveDbId rather than Id; a queued topic whose LiveDbId appears in no
		/// remote topic is dropped from both sets.
		/// </summary>
		private void UpdateLocalQueues(Topic[] remoteTopics)
		{
			foreach (var localTopic in topicsToDelete.ToList())
			{
				if (remoteTopics.All(remoteTopic => remoteTopic.LiveDbId != localTopic.LiveDbId))
				{
					topicsToDelete.Remove(localTopic);
				}
			}

			foreach (var localTopic in topicsToUpdate.ToList())
			{
				if (remoteTopics.All(remoteTopic => remoteTopic.LiveDbId != localTopic.LiveDbId))
				{
					topicsToUpdate.Remove(localTopic);
				}
			}
		}

		/// <summary>
		/// Saves the current camera, switches to each viewpoint of the topic and of its comments so
		/// that each view is saved, then restores the camera.
		/// </summary>
		private static void UpdateSnapshotsForTopic(Topic topic)
		{
			var currentView = View3d.GetCameraPosition();
			foreach (var viewpoint in topic.Viewpoints)
			{
				View3d.SwitchAndSaveView(viewpoint, false, false);
			}

			foreach (var viewpoint in topic.Comments.SelectMany(comment => comment.Viewpoints))
			{
				View3d.SwitchAndSaveView(viewpoint, false, false);
			}

			View3d.SetCameraPosition(currentView, true, false);
		}

		private void UpdateLocalTopicWithRemote(Topic localTopic, Topic remoteTopic)
		{
			// The local topic's selection state is carried over to the remote copy that replaces
			// it.
			var localTopicIsSelected = localTopic.IsSelected;

			VdcProject.Instance.Store.Remove(localTopic);
			localTopic.Dispose();
			VdcProject.Instance.Store.Add(remoteTopic);
			remoteTopic.IsSelected = localTopicIsSelected;
			UpdateSnapshotsForTopic(remoteTopic);
		}

		/// <summary>
		/// Only a Reset clears the queues; item-level list changes leave them as they are.
		/// </summary>
		private void StoreOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
		{
			if (listChangedEventArgs.ListChangedType != ListChangedType.Reset)
			{
				return;
			}

			topicsToDelete.Clear();
			topicsToUpdate.Clear();
			topicsToAdd.Clear();
		}

		private async Task TryToDeleteRemoteTopicAsync(Topic topicToDelete)
		{
			var qrCode = VdcProject.Instance.MagnetLiveProjectInfo.QrCode;

			try
			{
				// Only a true result dequeues the topic; false or an exception keeps it for retry.
				if (await TopicSync.DeleteTopicAsync(topicToDelete, qrCode))
				{
					topicsToDelete.Remove(topicToDelete);
				}
			}
			catch(Exception e) { }
		}

		private async Task TryToAddRemoteTopicAsync(Topic topicToAdd)
		{
			var qrCode = VdcProject.Instance.MagnetLiveProjectInfo.QrCode;
			try
			{
				var remoteTopic = await TopicSync.AddTopicAsync(topicToAdd, qrCode);
				if (remoteTopic != null)
				{
					// The remote LiveDbId is stored on the local topic, and UpdateLocalQueues uses
					// it for matching.
					topicToAdd.LiveDbId = remoteTopic.LiveDbId;
					topicsToAdd.Remove(topicToAdd);
				}
			}
			catch(Exception e) { }
		}

		private async Task TryToUpdateRemoteTopicAsync(Topic topicToUpdate)
		{
			var qrCode = VdcProject.Instance.MagnetLiveProjectInfo.QrCode;
			try
			{
				// A null result or an exception keeps the topic queued, which also keeps
				// topicStructureUpdatedLocally set.
				var remoteTopic = await TopicSync.UpdateTopicAsync(topicToUpdate, qrCode);
				if (remoteTopic != null)
				{
					topicsToUpdate.Remove(topicToUpdate);
				}
			}
			catch(Exception e) { }
		}
	}
}
