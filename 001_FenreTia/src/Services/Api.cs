using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using Evdelia.Libraries;
using FenreTia.Helpers;
using FenreTia.Models;
using Xamarin.Forms;

namespace FenreTia.Services
{
	public enum RestMethod
	{
		GET, POST, PUT, PATCH, DELETE
	}
}
