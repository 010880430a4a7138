namespace Swrve.Helpers
{
	/// <summary>
	/// This enum assists in the disambiguation of WWW errors.
	/// </summary>
	public enum WwwDeducedError
	{
		/// <summary>
		/// No error detected.
		/// </summary>
		NoError,
		
		/// <summary>
		/// An error was detected in a network connection. Error will be null.
		/// </summary>
		NetworkError,
		
		/// <summary>
		/// The application level HTTP header contains an error.
		/// </summary>
		ApplicationErrorHeader,
		
        /// <summary>
		/// The application level HTTP body contains an error.
		/// </summary>
		ApplicationErrorBody,
    }
}
