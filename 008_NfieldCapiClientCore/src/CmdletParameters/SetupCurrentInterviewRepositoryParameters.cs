/*
 * Holds one IInterviewStartContext, which is rejected when null and can be read only after
 * Initialize. StartInterviewCommandParameter implements that interface, so such a command
 * parameter can be supplied here directly.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class SetupCurrentInterviewRepositoryParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private IInterviewStartContext _interviewStartContext;
    #endregion

    #region Properties

    public IInterviewStartContext InterviewStartContext
    {
        get
        {
            EnsureInitialized();
            return _interviewStartContext;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "InterviewStartContext");
            _interviewStartContext = value;
        }
    }

    #endregion

    #region Methods
    #endregion
}
