/*
 * Declares a holder of custom string key and value pairs that can be added and listed.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ICustomPropertiesContainer
    {
        void AddCustomProperty(string propertyKey, string propertyValue);

        IEnumerable<KeyValuePair<string, string>> CustomProperties { get; }
    }
}
