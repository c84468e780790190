/*
 * Deletes all temporary CAPI interview data through the interview writer and then reports Ok.
 */
using System;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Takes no parameters and clears the stored temporary data for all interviews at once, not
    /// just one.
    /// </summary>
    [CommandDefinition("ClearStoredInterviewData")]
    public class ClearStoredInterviewDataCommand : CommandWithoutParametersBase
    {
        #region Attributes

        private readonly IInterviewWriter _interviewWriter;

        #endregion Attributes

        #region Constructor

        public ClearStoredInterviewDataCommand(IInterviewWriter interviewWriter)
        {
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            _interviewWriter = interviewWriter;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(Action<CommandResult> onComplete)
        {
            _interviewWriter.DeleteAllTempCapiInterviewData();
            // A null callback is skipped by the ?. operator, so the command can run without a
            // caller waiting for it.
            onComplete?.Invoke(CommandResult.Ok);
        }

        #endregion Public methods
    }
}
