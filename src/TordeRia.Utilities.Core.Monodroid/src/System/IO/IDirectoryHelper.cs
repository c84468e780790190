namespace System.IO
{
	/// <summary>
	/// Interface for directory operations
	/// </summary>
	public interface IDirectoryHelper
	{
		/// <summary>
		/// Wrapped so directory checks can be replaced in tests.
		/// </summary>
		bool Exists(string path);
	}
}
