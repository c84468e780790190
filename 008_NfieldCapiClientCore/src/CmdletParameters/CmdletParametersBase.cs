/*
 * Gives every parameter class a two-phase life: properties are first filled by name from an
 * arbitrary object through reflection, and then a flag unlocks the getters that derived classes
 * guard with EnsureInitialized.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    /// Basis for all cmdlet parameters
    /// </summary>
    public abstract class CmdletParametersBase
    {
        #region Constructors

        #endregion

        #region Fields

        /// <summary>
        /// Only Initialize sets this, and only to true.
        /// </summary>
        private bool _initialized;

        #endregion

        #region Properties

        #endregion

        #region Methods

        protected void EnsureInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("Parameters not initialized");
            }
        }

        public CmdletParametersBase Initialize(object parameters)
        {
            IDictionary<string, object> p = CmdletParameterConverter.Convert(parameters);
            var type = GetType();
            foreach (KeyValuePair<string, object> param in p)
            {
                // GetType returns the runtime type, so properties declared on derived classes are
                // found; keys with no public property of that exact name are skipped.
                PropertyInfo pi = type.GetProperty(param.Key);

                if (pi != null)
                {
                    // Runs the property's setter, so its Ensure checks apply; a throw there stops
                    // the loop and leaves _initialized false.
                    pi.SetValue(this, param.Value);
                }
            }

            _initialized = true;
            return this;
        }

        public override string ToString()
        {
            return "";
        }

        #endregion
    }
}
