namespace TordeRia.Configuration
{
	/// <summary>
	/// A generic typed xml setting.
	/// </summary>
	public interface IXmlSetting<T> : IXmlSetting
	{
		/// <summary>
		/// The setting as a strongly-typed value
		/// </summary>
		T Value { get; set; }

		/// <summary>
		/// A value indicating whether this setting is valid
		/// </summary>
		bool IsValid { get; }

		/// <summary>
		/// The setting identifier
		/// </summary>
		string Id { get; }
	}
}
