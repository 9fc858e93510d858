/*
 * Stores the app's persistent flags, counters, dates and identifiers in the platform settings
 * store via CrossSettings, one key per property. Nothing is held in memory, so each getter reads
 * the store and each setter writes it at once. A getter returns its fallback default whenever its
 * key was never written or has been wiped by EmptyCache.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;

namespace FenreTia.Services {
	public class Cache : ICacheServices {

		public bool FindPageVisualized {
			// Reads false until something sets it, so a new install counts as not yet visualized.
			get => CrossSettings.Current.GetValueOrDefault(_findPageVisualizedKey, false);
			set => CrossSettings.Current.AddOrUpdateValue(_findPageVisualizedKey, value);
		}

		/// <summary>
		/// This string is the storage key; changing it makes the getter read a new key, so values
		/// already saved under the old one fall back to the default.
		/// </summary>
		private string _findPageVisualizedKey = "FindPageVisualized";

		public string UserAppId {
			// A missing key yields an empty string, so callers can test for "" rather than null.
			get => CrossSettings.Current.GetValueOrDefault(_userAppIdKey, string.Empty);
			set => CrossSettings.Current.AddOrUpdateValue(_userAppIdKey, value);
		}

		private string _userAppIdKey = "UserAppId";

		public string UserCity {
			get => CrossSettings.Current.GetValueOrDefault(_userCityKey, string.Empty);
			set => CrossSettings.Current.AddOrUpdateValue(_userCityKey, value);
		}

		private string _userCityKey = "UserCity";

		public string FcmToken {
			// The "" fallback is the same empty value as string.Empty used by the other string
			// properties.
			get => CrossSettings.Current.GetValueOrDefault(_fcmTokenKey, "");
			set => CrossSettings.Current.AddOrUpdateValue(_fcmTokenKey, value);
		}

		private string _fcmTokenKey = "FcmToken";

		public int SortingModePosition {
			// Falls back to position 0 when no sorting mode has been saved.
			get => CrossSettings.Current.GetValueOrDefault(_sortingModeKey, 0);
			set => CrossSettings.Current.AddOrUpdateValue(_sortingModeKey, value);
		}

		private string _sortingModeKey = "SortingMode";

		public string LastPushReceived {
			get => CrossSettings.Current.GetValueOrDefault(_lastPushReceivedKey, string.Empty);
			set => CrossSettings.Current.AddOrUpdateValue(_lastPushReceivedKey, value);
		}

		private string _lastPushReceivedKey = "LastPushReceived";

		public bool FirstTimeIsAppearing {
			// This is the only flag that defaults to true, so it reads true on a fresh install or
			// after EmptyCache until it is set to false.
			get => CrossSettings.Current.GetValueOrDefault(_firstTimeIsAppearingKey, true);
			set => CrossSettings.Current.AddOrUpdateValue(_firstTimeIsAppearingKey, value);
		}

		private string _firstTimeIsAppearingKey = "FirstTimeIsAppearing";

		public bool TutorialAlreadySeen {
			get => CrossSettings.Current.GetValueOrDefault(_tutorialAlreadySeenKey, false);
			set => CrossSettings.Current.AddOrUpdateValue(_tutorialAlreadySeenKey, value);
		}

		private string _tutorialAlreadySeenKey = "TutorialAlreadySeen";

		public bool CityAlreadyAutomaticallyChanged {
			get => CrossSettings.Current.GetValueOrDefault(_cityAlreadyAutomaticallyChangedKey, false);
			set => CrossSettings.Current.AddOrUpdateValue(_cityAlreadyAutomaticallyChangedKey, value);
		}

		private string _cityAlreadyAutomaticallyChangedKey = "CityAlreadyAutomaticallyChanged";

		public DateTime InstallationDate {
			// new DateTime() is DateTime.MinValue, which lets callers tell an unset date from a
			// real one.
			get => CrossSettings.Current.GetValueOrDefault(_installationDateKey, new DateTime());
			set => CrossSettings.Current.AddOrUpdateValue(_installationDateKey, value);
		}

		private string _installationDateKey = "InstallationDate";

		public int TimesThatChooseCityAdviceWasShown {
			// Incrementing needs a read followed by a separate write, for example 2 read, then 3
			// written back.
			get => CrossSettings.Current.GetValueOrDefault(_timesThatChooseCityAdviceWasShownKey, 0);
			set => CrossSettings.Current.AddOrUpdateValue(_timesThatChooseCityAdviceWasShownKey, value);
		}

		private string _timesThatChooseCityAdviceWasShownKey = "TimesThatChooseCityAdviceWasShown";

		public DateTime OnSleepDate {
			get => CrossSettings.Current.GetValueOrDefault(_onSleepDateKey, new DateTime());
			set => CrossSettings.Current.AddOrUpdateValue(_onSleepDateKey, value);
		}

		private string _onSleepDateKey = "OnSleepDate";


		public void EmptyCache() {
			// Clears the settings store, after which every property above returns its default
			// again.
			CrossSettings.Current.Clear();
		}
	}
}
