namespace TordeRia.Bootstrapping
{
	/// <summary>
	/// Interface to use when fetching current bootstrapper
	/// </summary>
	public interface IBootstrapper
	{
		/// <summary>
		/// Bootstrap the executing assembly
		/// </summary>
		void Bootstrap();
	}
}
