/*
 * Wraps the interview start context used to set up the current interview's repository. The context
 * setter runs Ensure.ArgumentNotNull, and the getter calls EnsureInitialized first.
 */
using Nfield.Capi.Client.Core.CommandParameters;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class SetupCurrentInterviewRepositoryParameters : CmdletParametersBase
    {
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

        /// <summary>
        /// A plain auto-property, so unlike InterviewStartContext it is not checked and does not
        /// call EnsureInitialized.
        /// </summary>
        public bool IsInterviewingResuming { get; set; }

        #endregion
    }
}
