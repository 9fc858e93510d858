namespace FenreTia.Services
{
	/// <summary>
	/// Chooses the back end; Api reads the base URL setting named after the selected member.
	/// </summary>
	public enum ApiEnvironment
	{ 
		Production,
		Staging,
		Development
	}
}
