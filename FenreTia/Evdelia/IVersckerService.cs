/*
 * Declares an asynchronous lookup of the last VersckerVersion for an app id and current version,
 * plus a settable UpdateRequired flag.
 */
using System.Threading.Tasks;

namespace Evdelia
{
	public interface IVersckerService
	{
		bool UpdateRequired { get; set; }
		Task<VersckerVersion> GetLastVersion(string appId, string currentVersion);
	}
}
