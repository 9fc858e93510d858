/*
 * Callback contract with one method, tutorialClosed, taking no arguments.
 */
namespace FenreTia.PageModels
{
	public interface TutorialPageDelegate
	{
		void tutorialClosed();
	}
}
