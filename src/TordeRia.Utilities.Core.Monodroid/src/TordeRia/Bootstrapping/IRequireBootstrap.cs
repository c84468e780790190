namespace TordeRia.Bootstrapping
{
	/// <summary>
	/// Interface to use if a class needs to be bootstrapped
	/// </summary>
	public interface IRequireBootstrap
	{
		/// <summary>
		/// Bootstrap this object
		/// </summary>
		void Bootstrap();
	}
}
