/*
 * Lists icon keys for point, element, arc radius and bar actions.
 */
namespace CaldaRel.IconKeys
{
	public enum ICON_KEYS
    {
		/// <summary>
		/// Numbering from 1 leaves the default value zero unnamed.
		/// </summary>
		APPLY = 1,
		CANCEL,
		ROTATE,

        ADDPOINTS,
        MOVEPOINTS,
        DELETEPOINTS,
		MOVE,
		COPY,
		DELETE,

		EDIT_LONGITUDINAL_PROFILE,
		EDIT_POINTS,
		SHOW_ARC_RADIUS,
		EDIT_ARC_RADIUS,


		EDIT_ELEMENT,
		APPLY_CANCEL_BAR,
		SIDEBAR_BACKGROUND,
		APPLY_TOPBAR,
		CANCEL_TOPBAR
      }
}
