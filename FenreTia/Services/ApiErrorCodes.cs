namespace FenreTia.Services
{
	/// <summary>
	/// Error codes; Api itself produces only Unknown and NetworkUnreachable, stored as strings in
	/// failure documents.
	/// </summary>
	public enum ApiErrorCodes
	{
		Unknown = 100,
		NetworkUnreachable = 101,

		Unauthorized = 13,

		BadRequest = 22,

		UserNotFound = 30,

		ProductNotFound = 40,
		ProductAlreadySold = 41,

		NotificationNotFound = 50
	}
}
