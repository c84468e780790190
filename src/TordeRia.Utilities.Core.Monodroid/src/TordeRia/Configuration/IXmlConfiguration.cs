/*
 * Contract for reading and editing an XML configuration. Keys, subsection names and key-value maps
 * are looked up by a section path, given either as one string or as an array of names. Settings
 * are read, written and removed through a definition string with optional extra arguments. Removal
 * also works by section path plus key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Configuration
{
    public interface IXmlConfiguration
    {
        string FileName { get; }

        IList<string> GetKeys(string sections);
        IList<string> GetKeys(string[] sections);

        IList<string> GetSections(string sections);
        IList<string> GetSections(string[] sections);

        IDictionary<string, string> GetKeyValueMap(string sections);
        IDictionary<string, string> GetKeyValueMap(string[] sections);

        void SetSetting<T>(T value, string definition, params object[] args);
        void SetSetting<T>(T value, string definition);
        /// <summary>
        /// A setting can be removed either by section path and key or by a single definition
        /// string.
        /// </summary>
        void RemoveSetting(string[] sections, string key);
        void RemoveSetting(string sections, string key);
        void RemoveSetting(string definition);
        void RemoveSection(string[] sections);
        void RemoveSection(string sections);

        bool CreatedInConstructor { get; }

        IXmlSetting GetSetting(string definition);

        /// <summary>
        /// CA1004 is suppressed because T appears only in the return type, so callers must always
        /// name T explicitly.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        IXmlSetting<T> GetSetting<T>(string definition, params object[] args);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        IXmlSetting<T> GetSetting<T>(bool testRequired, string definition, params object[] args);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        IXmlSetting<T> GetSetting<T>(string definition);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        IXmlSetting<T> GetSetting<T>(bool testRequired, string definition);
    }
}
