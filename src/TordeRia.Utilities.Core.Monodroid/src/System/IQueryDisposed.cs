namespace System
{
	/// <summary>
	/// Exposes a property to show if the object
	/// has been disposed or not.
	/// </summary>
	public interface IQueryDisposed : IDisposable
	{
		/// <summary>
		/// Lets callers test for disposal before use instead of catching the exception.
		/// </summary>
		bool IsDisposed { get; }
	}
}
