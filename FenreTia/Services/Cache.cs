using Plugin.Settings;
using System;
using System.Collections.Generic;

namespace FenreTia.Services {
	public class Cache : ICacheServices {

		public bool FindPageVisualized {
			get => CrossSettings.Current.GetValueOrDefault(_findPageVisualizedKey, false);
			set => CrossSettings.Current.AddOrUpdateValue(_findPageVisualizedKey, value);
		}

		private string _findPageVisualizedKey = "FindPageVisualized";

		public string UserAppId {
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
			get => CrossSettings.Current.GetValueOrDefault(_fcmToken, "");
			set => CrossSettings.Current.AddOrUpdateValue(_fcmToken, value);
		}

		private string _fcmToken = "FcmToken";

		public int SortingModePosition {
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
			get => CrossSettings.Current.GetValueOrDefault(_firstTimeIsAppearingKey, true);
			set => CrossSettings.Current.AddOrUpdateValue(_firstTimeIsAppearingKey, value);
		}

		private string _firstTimeIsAppearingKey = "FirstTimeIsAppearing";

		public bool TutorialAlreadySeen {
			get => CrossSettings.Current.GetValueOrDefault(_tutorialAlreadySeen, false);
			set => CrossSettings.Current.AddOrUpdateValue(_tutorialAlreadySeen, value);
		}

		private string _tutorialAlreadySeen = "TutorialAlreadySeen";

		public bool CityAlreadyAutomaticallyChanged {
			get => CrossSettings.Current.GetValueOrDefault(_cityAlreadyAutomaticallyChanged, false);
			set => CrossSettings.Current.AddOrUpdateValue(_cityAlreadyAutomaticallyChanged, value);
		}

		private string _cityAlreadyAutomaticallyChanged = "CityAlreadyAutomaticallyChanged";

		public DateTime InstallationDate {
			get => CrossSettings.Current.GetValueOrDefault(_installationDate, new DateTime());
			set => CrossSettings.Current.AddOrUpdateValue(_installationDate, value);
		}

		private string _installationDate = "InstallationDate";

		public int TimesThatChooseCityAdviceWasShown {
			get => CrossSettings.Current.GetValueOrDefault(_timesThatChooseCityAdviceWasShown, 0);
			set => CrossSettings.Current.AddOrUpdateValue(_timesThatChooseCityAdviceWasShown, value);
		}

		private string _timesThatChooseCityAdviceWasShown = "TimesThatChooseCityAdviceWasShown";

		public DateTime OnSleepDate {
			get => CrossSettings.Current.GetValueOrDefault(_onSleepDate, new DateTime());
			set => CrossSettings.Current.AddOrUpdateValue(_onSleepDate, value);
		}

		private string _onSleepDate = "OnSleepDate";


		public void EmptyCache() {
			CrossSettings.Current.Clear();
		}
	}
}
