/*
 * Pairs the address a result is created for with an IsIntermediate flag. The Address setter runs
 * Ensure.ArgumentNotNull, and each getter calls EnsureInitialized first.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class CreateResultForAddressParameters : CmdletParametersBase
    {
        #region Fields

        private Address _address;
        private bool _isIntermediate;

        #endregion

        #region Properties

        public Address Address
        {
            get
            {
                EnsureInitialized();
                return _address;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "AddressId");
                _address = value;
            }
        }

        public bool IsIntermediate
        {
            get
            {
                EnsureInitialized();
                return _isIntermediate;
            }
            set
            {
                _isIntermediate = value;
            }
        }

        #endregion

        /// <summary>
        /// Reads three ids through Address, so Address must be set before logging.
        /// </summary>
        public override string ToString()
        {
            // For survey S1, sampling point P1, address A1 and no intermediate flag, this gives
            // "Survey id: S1, Sampling point id: P1, Address id: A1, intermediate: False".
            return "Survey id: " + Address.SurveyId +
                ", Sampling point id: " + Address.SamplingPointId +
                String.Format(", Address id: {0}, intermediate: {1}",
                    Address.AddressId,
                    IsIntermediate);
        }
    }
}
