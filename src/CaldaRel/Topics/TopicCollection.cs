using System.Collections.Generic;

namespace CaldaRel.Topics
{
	/// <summary>
	/// Encapsulating class to be used in linq statements to make them more readable
	/// </summary>
	/// <remaks>
	///  For example:
	///		TopicCollection topics = ...;
	///		DcdStatusType.DcdStatusTypeValue statusCompleted = dcdstatustype.GetCompleted().statusValue;
	///		
	///		// Get public topics that also actually had some DcdStatus and it is True - means "Done"
	///		TopicCollection completedTopics = topics.Where(topic => (topic.Public && (topic.Status != null && topic.Status.IsTrue == true) ));
	/// </remaks>
	public class TopicCollection : List<Topic>
	{
		public TopicCollection() : base()
		{

		}

		/// <summary>
		/// Constructor: Initializes the TopicCollection with topics inneded to be processed
		/// </summary>
		/// <param name="topics">Topics</param>
		public TopicCollection(IEnumerable<Topic> topics) : base()
		{
			foreach(Topic topic in topics)
			{
				this.Add(topic);
			}
		}
	}
}
