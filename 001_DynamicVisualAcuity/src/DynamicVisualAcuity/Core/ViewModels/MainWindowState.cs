/*
 * Names the three modes the main window can be in.
 */
namespace DynamicVisualAcuity.Core.ViewModels
{
	public enum MainWindowState
	{
		Viewer, PersonalIdEditor, Tester
	}
}
