using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;

namespace Evdelia
{
	/// <summary>The last release of an app, as the version server tells it.</summary>
	public class VersckerVersion
	{
		[JsonProperty("version")]
		public string Version { get; set; }

		[JsonProperty("required")]
		public bool Required { get; set; }
	}

	/// <summary>Compares the app's version with the last released one and runs the matching command.</summary>
	public class Verscker
	{
		readonly string _appId;
		readonly string _currentVersion;
		readonly IVersckerService _service;

		public ICommand UpdateSuggestedCommand { get; set; }
		public ICommand UpdateRequiredCommand { get; set; }
		public ICommand NoUpdateCommand { get; set; }

		public Verscker(string appId, string currentVersion, IVersckerService service)
		{
			_appId = appId;
			_currentVersion = currentVersion;
			_service = service;
		}

		public async Task Check()
		{
			var last = await _service.GetLastVersion(_appId, _currentVersion);
			// No answer (null), or a last version that is not newer, gives NoUpdateCommand.
			// Otherwise the service's flag from this same call picks required or suggested.
			var command = last == null || Normalize(last.Version) <= Normalize(_currentVersion)
				? NoUpdateCommand
				: _service.UpdateRequired ? UpdateRequiredCommand : UpdateSuggestedCommand;
			// An unset command is skipped. The command receives the server's answer.
			command?.Execute(last);
		}

		/// <summary>Version number with missing parts as 0, so that 1.10 &gt; 1.9 and 1.1 == 1.1.0.</summary>
		static Version Normalize(string version)
		{
			var parts = (version ?? "").Split('.').Select(x => int.TryParse(x, out var n) ? n : 0).Concat(new int[4]).ToArray();
			return new Version(parts[0], parts[1], parts[2], parts[3]);
		}
	}
}
