// Stand-in for Plugin.FirebasePushNotification (not served by any registry here): the phone delivers the pushes
// that Firebase would; registering gets a token, as Firebase gives one.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.FirebasePushNotification
{
	public class FirebasePushNotificationTokenEventArgs : EventArgs
	{
		public string Token { get; }

		public FirebasePushNotificationTokenEventArgs(string token)
		{
			Token = token;
		}
	}

	public class FirebasePushNotificationDataEventArgs : EventArgs
	{
		public IDictionary<string, object> Data { get; }

		public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
		{
			Data = data;
		}
	}

	public class FirebasePushNotificationResponseEventArgs : FirebasePushNotificationDataEventArgs
	{
		public string Identifier { get; }

		public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "") : base(data)
		{
			Identifier = identifier;
		}
	}

	public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);
	public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
	public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

	public static class CrossFirebasePushNotification
	{
		/// <summary>The phone puts a new one in place for each start of the app.</summary>
		public static FirebasePushNotification Current { get; set; } = new FirebasePushNotification();
	}

	public sealed class FirebasePushNotification
	{
		public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
		public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
		public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

		/// <summary>The token the device already has, if any.</summary>
		public FirebasePushNotification(string token = null)
		{
			Token = token;
		}

		public string Token { get; private set; }

		public void RegisterForPushNotifications()
		{
			if (Token == null)
			{
				RefreshToken();
			}
		}

		/// <summary>Firebase issues a new token; the app hears of it on another thread.</summary>
		public Task RefreshToken()
		{
			Token = "fcm-" + Guid.NewGuid().ToString("N");
			var token = Token;
			return Task.Run(() => OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token)));
		}

		public void Receive(IDictionary<string, object> data) => OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

		public void Open(IDictionary<string, object> data) => OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
	}
}
