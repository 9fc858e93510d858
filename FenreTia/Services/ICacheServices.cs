/*
 * Declares cached user and app-state values as read-write properties, plus EmptyCache. Api reads
 * UserAppId on each request to build the user_app_id query parameter and the user path.
 */
using System;
using FenreTia.Models;

namespace FenreTia.Services
{
	public interface ICacheServices
	{
		String UserAppId { get; set; }
		String UserCity { get; set; }
		String FcmToken { get; set; }

		int SortingModePosition { get; set; }
		string LastPushReceived { get; set; }

		bool FindPageVisualized { get; set; }
		bool FirstTimeIsAppearing { get; set; }

		bool TutorialAlreadySeen { get; set; }

		DateTime InstallationDate { get; set; }

		int TimesThatChooseCityAdviceWasShown { get; set; }
		bool CityAlreadyAutomaticallyChanged { get; set; }

		DateTime OnSleepDate { get; set; }

		void EmptyCache();
	}
}
