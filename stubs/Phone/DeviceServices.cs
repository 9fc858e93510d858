// Stand-ins for the Android head's device services (the head can't be built here): each shows what it does on the
// console phone's screen. They act on the phone in use, so the app may keep them across starts.
using System;
using Evdelia;
using Evdelia.Libraries;
using FenreTia.Helpers;
using Xamarin.Forms;

namespace Phone
{
	sealed class HudProvider : IHudProvider
	{
		public void ShowProgress(string message = "") => ConsolePhone.Current.Hud = "caricamento " + message;
		public void ShowSuccess(string message = "") => ConsolePhone.Current.Notice("HUD ok: " + message);
		public void ShowError(string message = "") => ConsolePhone.Current.Notice("HUD errore: " + message);
		public void Dismiss() => ConsolePhone.Current.Hud = null;
	}

	sealed class ToastMessage : IToastMessage
	{
		public void ShowToast(string message) => ConsolePhone.Current.Notice("Toast: " + message);
	}

	sealed class AppInfo : IAppInfo
	{
		public string AppId() => ConsolePhone.Current.Options.AppId;
		public string AppVersion() => ConsolePhone.Current.Options.AppVersion;
		public int GetBadgeNumber() => ConsolePhone.Current.Badge;
		public void SetBadgeNumber(int badge) => ConsolePhone.Current.Badge = badge;
	}

	/// <summary>Opens another app by its link when the phone has it (WhatsApp can be missing), else the fallback link.</summary>
	sealed class Links : ITKLinks
	{
		public bool OpenAppFromLink(string protocol, string url) => OpenAppFromLink(protocol, url, false, null, null);

		public bool OpenAppFromLink(string protocol, string url, bool checkCanOpenUrl) => OpenAppFromLink(protocol, url, checkCanOpenUrl, null, null);

		public bool OpenAppFromLink(string protocol, string url, bool checkCanOpenUrl, string fallbackProtocol, string fallbackUrl)
		{
			var phone = ConsolePhone.Current;
			if (!protocol.StartsWith("whatsapp") || phone.Options.WhatsAppInstalled)
			{
				phone.Notice("Aperto: " + protocol + url);
				return true;
			}
			if (fallbackProtocol != null)
			{
				phone.Notice("Aperto: " + fallbackProtocol + fallbackUrl);
				return true;
			}
			return false;
		}
	}

	sealed class Share : IShare
	{
		public void ShareProduct(string productUrl, Rectangle? bounds) => ConsolePhone.Current.Notice("Condividi: " + productUrl);
	}
}
