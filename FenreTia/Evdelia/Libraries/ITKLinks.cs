/*
 * Declares three OpenAppFromLink overloads, adding an optional check and then a fallback protocol
 * and URL.
 */
namespace Evdelia.Libraries
{
	public interface ITKLinks
	{
		bool OpenAppFromLink(string protocol, string url);

		bool OpenAppFromLink(string protocol, string url, bool checkCanOpenUrl);

		bool OpenAppFromLink(string protocol, string url, bool checkCanOpenUrl, string fallbackProtocol, string fallbackUrl);
	}
}
