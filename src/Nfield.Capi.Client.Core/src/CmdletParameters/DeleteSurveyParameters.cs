/*
 * Survey id parameters plus a NotifyService flag that has no check, defaults to false, and whose
 * getter calls EnsureInitialized.
 */
namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class DeleteSurveyParameters : SurveyIdParameters
    {
        #region Fields
        private bool _notifyService;
        #endregion

        #region Properties
        public bool NotifyService
        {
            get
            {
                EnsureInitialized();
                return _notifyService;
            }
            set
            {
                _notifyService = value;
            }
        }
        #endregion
    }
}
