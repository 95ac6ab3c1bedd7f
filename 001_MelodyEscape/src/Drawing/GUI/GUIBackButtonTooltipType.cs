/*
 * Lists which label, if any, a back button's tooltip shows.
 */
namespace MelodyEscape.Drawing.GUI
{
	public enum GUIBackButtonTooltipType
	{
		None,
		Back,
		BackAndCancel,
		BackToMainMenu,
		ResumeGame
	}
}
