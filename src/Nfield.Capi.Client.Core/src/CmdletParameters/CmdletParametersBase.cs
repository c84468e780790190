/*
 * Fills a derived parameter object from any object. CmdletParameterConverter first turns that
 * object into key/value pairs. Each value is then written into the public property whose name
 * equals the key. Derived getters check the flag that Initialize sets last.
 */
using System;
using System.Reflection;
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    public abstract class CmdletParametersBase
    {
        private bool _initialized;

        protected void EnsureInitialized()
        {
            if (!_initialized) throw new InvalidOperationException("Parameters not initialized");
        }

        public CmdletParametersBase Initialize(object parameters)
        {
            var parameterCollection = CmdletParameterConverter.Convert(parameters);

            var settingsType = GetType();

            foreach (var parameter in parameterCollection)
            {
                // A key with no matching public property is skipped. If SetValue throws,
                // Initialize stops and the object stays uninitialized.
                var propertyInfo = settingsType.GetProperty(parameter.Key);
                if (propertyInfo != null)
                {
                    propertyInfo.SetValue(this, parameter.Value);
                }
            }

            _initialized = true;
            return this;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
