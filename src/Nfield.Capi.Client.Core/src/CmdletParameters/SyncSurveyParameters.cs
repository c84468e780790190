using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class SyncSurveyParameters : SurveyIdParameters
    {
        #region Fields

        /// <summary>
        /// The size counted for a survey's details: SyncBase adds it to each survey's download size
        /// and SyncSurveyCmdlet reports it as progress once the details have arrived.
        /// </summary>
        public const long DefaultSurveySize = 900;

        private bool _updateIfExists;
        #endregion

        #region Properties
        public bool UpdateIfExists
        {
            get
            {
                EnsureInitialized();
                return _updateIfExists;
            }
            set
            {
                _updateIfExists = value;
            }
        }

        /// <summary>
        /// SurveyMediaFiles has no check and does not go through EnsureInitialized.
        /// </summary>
        public SurveyMediaFiles SurveyMediaFiles { get; set; }
        #endregion

        public override string ToString()
        {
            return string.Format("{0}, Update if exists: {1}", base.ToString(), UpdateIfExists);
        }
    }
}
