/*
 * Pairs a CommandStatusCode with a readable message. Three shared instances provide fixed messages
 * for the Unknown, Ok and Cancel outcomes, while Error statuses are built per call, carrying an
 * exception message or an unknown command name.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandStatus
    {
        public static readonly CommandStatus EmptyStatus = new EmptyCommandStatus();

        public static readonly CommandStatus OkStatus = new OkCommandStatus();

        public static readonly CommandStatus CancelStatus = new CancelCommandStatus();

        public CommandStatusCode StatusCode { get; private set; }

        public string Message { get; private set; }

        public CommandStatus(CommandStatusCode statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        private sealed class EmptyCommandStatus : CommandStatus
        {
            /// <summary>
            /// Uses the Unknown code, which is what the processor returns when a command never
            /// reported a result.
            /// </summary>
            public EmptyCommandStatus()
                : base(CommandStatusCode.Unknown, "Command has completed with an unknown result")
            {
            }
        }

        private sealed class OkCommandStatus : CommandStatus
        {
            public OkCommandStatus()
                : base(CommandStatusCode.Ok, "Command has completed successfully")
            {
            }
        }

        private sealed class CancelCommandStatus : CommandStatus
        {
            public CancelCommandStatus()
                : base(CommandStatusCode.Cancel, "Command has been cancelled")
            {
            }
        }
    }
}
