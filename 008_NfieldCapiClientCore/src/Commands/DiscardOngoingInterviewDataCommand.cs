/*
 * Deletes the temporary CAPI data of the interview in progress through the interview writer, then
 * reports Ok.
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
    /// Takes no parameters and affects only the ongoing interview's temporary data, unlike the
    /// command that clears all of it.
    /// </summary>
    [CommandDefinition("DiscardOngoingInterview")]
    public class DiscardOngoingInterviewDataCommand : CommandWithoutParametersBase
    {
        #region Attributes

        private readonly IInterviewWriter _interviewWriter;

        #endregion Attributes

        #region Constructor

        public DiscardOngoingInterviewDataCommand(IInterviewWriter interviewWriter)
        {
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            _interviewWriter = interviewWriter;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(Action<CommandResult> onComplete)
        {
            _interviewWriter.DeleteTempCapiInterviewData();
            // The callback is invoked directly, so a null onComplete throws NullReferenceException
            // after the data has been deleted.
            onComplete(CommandResult.Ok);
        }

        #endregion Public methods
    }
}
