
namespace CaldaRel
{
	public class VdcCollaborationInfo : VdcBaseObject
	{
		/// <summary>
		/// Project id on the collaboration server.
		/// </summary>
		public int CollaborationServerProjectId { get; set; }

		/// <summary>
		/// Nothing to do when a project loads.
		/// </summary>
		override public void DoAtProjectLoad() { }
	}
}
