/*
 * Declares progress, success and error indicators, each with an optional message, and Dismiss.
 */
namespace FenreTia.Helpers
{
	public interface IHudProvider
	{
		void ShowProgress(string message = "");
		void ShowSuccess(string message = "");
		void ShowError(string message = "");
		void Dismiss();
	}
}
