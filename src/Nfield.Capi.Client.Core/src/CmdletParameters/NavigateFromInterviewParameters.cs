using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    ///     Parameters for navigating to the Start page.
    /// </summary>
    internal class NavigateFromInterviewParameters : SurveyInterviewIdParameters
    {
        #region Fields

        /// <summary>
        /// All four fields of this type are optional and none of them is checked.
        /// </summary>
        private bool _isSuspended;

        /// <summary>
        ///     Address id of the address belonging to the interview to navigate from.
        /// </summary>
        private string _addressId;

        /// <summary>
        ///     Sampling point id of the sampling point to navigate to.
        /// </summary>
        private string _samplingPointId;

        /// <summary>
        /// A value indicating whether the data did get saved after the interview closed.
        /// </summary>
        private bool _dataSaved;

        #endregion

        #region Properties

        /// <summary>
        /// Without a check, this can be null, and then the log text shows an empty address id.
        /// </summary>
        public string AddressId
        {
            get
            {
                EnsureInitialized();
                return _addressId;
            }

            set
            {
                _addressId = value;
            }
        }

        public string SamplingPointId
        {
            get
            {
                EnsureInitialized();
                return _samplingPointId;
            }

            set
            {
                _samplingPointId = value;
            }
        }

        public bool IsSuspended
        {
            get
            {
                EnsureInitialized();
                return _isSuspended;
            }

            set
            {
                _isSuspended = value;
            }
        }

        public bool DataSaved
        {
            get
            {
                EnsureInitialized();
                return _dataSaved;
            }

            set
            {
                _dataSaved = value;
            }
        }

        #endregion

        /// <summary>
        /// This builds on the base text, which holds the survey and interview ids. Null ids
        /// concatenate as empty strings.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ", Sampling point id: " + SamplingPointId + ", Address id: " +
                   AddressId + string.Format(", Is suspended: {0}, Is data saved: {1}", IsSuspended, DataSaved);
        }
    }
}
