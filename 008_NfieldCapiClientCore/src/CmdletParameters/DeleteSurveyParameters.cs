/*
 * Adds a NotifyService flag to SurveyIdParameters. The flag accepts any value, stays false when
 * the input lacks that key, and can be read only after Initialize.
 */
namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DeleteSurveyParameters : SurveyIdParameters
{
    #region Constructors
    #endregion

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

    #region Methods
    #endregion
}
