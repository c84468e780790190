using System;

namespace TordeRia.Configuration
{
	/// <summary>
	/// Non-generic Xml Setting interface
	/// </summary>
	public interface IXmlSetting
	{
		/// <summary>
		/// A observable event that will call the callback before the setting value is removed
		/// </summary>
		event EventHandler<XmlSettingChangingEventArgs> SettingValueRemoving;

		/// <summary>
		/// A observable event that will call the callback when the setting value is removed
		/// </summary>
		event EventHandler<XmlSettingChangedEventArgs> SettingValueRemoved;

		/// <summary>
		/// A observable event that will call the callback before the setting value is changed
		/// </summary>
		event EventHandler<XmlSettingChangingEventArgs> SettingValueChanging;

		/// <summary>
		/// A observable event that will call the callback when the setting value is changed
		/// </summary>
		event EventHandler<XmlSettingChangedEventArgs> SettingValueChanged;

		/// <summary>
		/// The setting as a string value
		/// </summary>
		string StringValue { get; set; }

		/// <summary>
		/// Removes this setting from the configuration file.
		/// </summary>
		void Remove();

		/// <summary>
		/// Gets a value indicating whether this <see cref="IXmlSetting"/> exist in the configuration file.
		/// </summary>
		/// <value><c>true</c> if exist in the configuration file; otherwise, <c>false</c>.</value>
		bool ExistsInConfiguration { get; }
	}
}
