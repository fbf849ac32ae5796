namespace CloudServices2
{
	/// <summary>
	/// The base class for responses that specify errors.
	/// </summary>
	public class ServiceResponse
	{
		public string Status { get; set; }

		/// <summary>
		/// A valid error code understood by the implementing class
		/// </summary>
		public string ErrorCode { get; set; }

		public string ErrorMessage { get; set; }
	}
}
