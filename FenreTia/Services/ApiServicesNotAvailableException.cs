using System;

namespace FenreTia.Services
{
	/// <summary>The back end answered 503: its services are not available for now.</summary>
	public class ApiServicesNotAvailableException : Exception
	{
		public ApiServicesNotAvailableException() : base("Servizi FenreTia non disponibili")
		{
		}
	}
}
