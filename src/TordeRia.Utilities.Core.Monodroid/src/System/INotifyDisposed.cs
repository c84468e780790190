namespace System
{
	/// <summary>
	/// Provides a notification when an object is disposed
	/// </summary>
	public interface INotifyDisposed
	{
		/// <summary>
		/// Raised when the object that owns it is disposed.
		/// </summary>
		event EventHandler Disposed;
	}
}
