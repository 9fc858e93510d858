/*
 * Declares reading the app id and version, and reading or setting the badge number.
 */
namespace Evdelia
{
	public interface IAppInfo
	{
		string AppId();
		string AppVersion();

		int GetBadgeNumber();
		void SetBadgeNumber(int badge);
	}
}
