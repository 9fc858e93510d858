/*
 * Declares one method that supplies an HttpClientHandler through GetInsecureHandler.
 */
using System.Net.Http;

namespace FenreTia.Helpers
{
	public interface IHttpClientService
	{
		HttpClientHandler GetInsecureHandler();
	}
}
