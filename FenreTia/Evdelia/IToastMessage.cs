/*
 * Declares showing a message string as a toast.
 */
namespace Evdelia
{
	public interface IToastMessage
	{
		void ShowToast(string message);
	}
}
