// The host's part, as the Android head's MainActivity does it: start the phone, register its device services, load the app.
using System;
using Phone;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var phone = new ConsolePhone(PhoneOptions.Parse(args));
			phone.RegisterDeviceServices();
			phone.LoadApplication(new FenreTia.App());
			phone.Run(Console.In, Console.Out);
		}
	}
}
