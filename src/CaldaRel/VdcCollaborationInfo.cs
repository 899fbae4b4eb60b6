
/*
 * A project object that adds a numeric collaboration server project id to VdcBaseObject.
 */
namespace CaldaRel
{
	public class VdcCollaborationInfo : VdcBaseObject
	{
		public int CollaborationServerProjectId { get; set; }
	}
}
