/*
 * Carries what the location validation screen needs: whether validation is required, an accuracy
 * value and the location data as a JSON object. None of the setters checks its value, and each
 * getter calls EnsureInitialized first.
 */
using Newtonsoft.Json.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class ShowLocationValidationScreenParameters : CmdletParametersBase
    {
        #region Fields

        private bool _requiresLocationValidation;

        /// <summary>
        /// An int with no range check; it is 0 unless set.
        /// </summary>
        private int _requiredAccuracy;
        /// <summary>
        /// May stay null, since the setter does not check its value.
        /// </summary>
        private JObject _locationData;

        #endregion

        #region Properties

        public bool RequiresLocationValidation
        {
            get
            {
                EnsureInitialized();
                return _requiresLocationValidation;
            }
            set
            {
                _requiresLocationValidation = value;
            }
        }

        public int RequiredAccuracy
        {
            get
            {
                EnsureInitialized();
                return _requiredAccuracy;
            }
            set
            {
                _requiredAccuracy = value;
            }
        }

        public JObject LocationData
        {
            get
            {
                EnsureInitialized();
                return _locationData;
            }
            set
            {
                _locationData = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Requires validation: {0}", RequiresLocationValidation);
        }
    }
}
