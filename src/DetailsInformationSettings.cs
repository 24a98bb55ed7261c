namespace Sage.Logging.Internal
{
	/// <summary>
	/// Settings of the log details.
	/// </summary>
	public class DetailsInformationSettings
	{
		public static DetailsInformationSettings DetailsInformation { get; } = new DetailsInformationSettings();

		/// <summary>
		/// The folder of the log detail files, with %NAME% environment variables left for the
		/// path registrar to resolve.
		/// </summary>
		public string DetailsFolder { get; set; } = "%PVDATA%/details";
	}
}
