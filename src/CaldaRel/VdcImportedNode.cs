/*
 * Creates a visible, handled, inactive explorer node named by the localized Imported resource
 * string.
 */
using VdcLocalization;

namespace CaldaRel
{
    public class VdcImportedNode : VdcExplorableBaseObject
    {
        public VdcImportedNode()
        {
            // Matches the base default of being its own parent.
            this.ParentId = this.Id;
            this.Name = VdcLocalization.Resources.Imported;
            this.IsVisible = true;
            this.SortKey = "";
            this.IsHandled = true;
            this.IsActive = false;
        }

        public override void DoAtProjectLoad() { }
    }
}
