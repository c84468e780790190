/*
 * Pairs a CommandStatusCode with a message that describes a command outcome. Three shared statuses
 * are exposed: EmptyStatus (code Unknown), OkStatus (code Ok) and CancelStatus (code Cancel). Each
 * is created once from a private sealed subclass that fixes its code and message. CommandResult's
 * Ok, Cancel and Empty instances are built on these, while failing commands build their own
 * status, such as ServerError with the exception message. Both setters are private, so the code
 * and message stay as constructed.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandStatus
    {
        public CommandStatusCode StatusCode { get; private set; }
        public string Message { get; private set; }

        public CommandStatus(CommandStatusCode statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }


        /// <summary>
        /// Backs EmptyStatus. The Unknown code marks a command that reported no result of its own.
        /// </summary>
        private sealed class EmptyCommandStatus : CommandStatus
        {
            [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Commands.CommandStatus.#ctor(Nfield.Capi.Client.Core.Commands.CommandStatusCode,System.String)", Justification = "internal use only")]
            public EmptyCommandStatus()
                : base(CommandStatusCode.Unknown, "Command has completed with an unknown result")
            {
            }
        }

        private sealed class OkCommandStatus : CommandStatus
        {
            [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Commands.CommandStatus.#ctor(Nfield.Capi.Client.Core.Commands.CommandStatusCode,System.String)", Justification = "internal use only")]
            public OkCommandStatus()
                : base(CommandStatusCode.Ok, "Command has completed successfully")
            {
            }
        }

        private sealed class CancelCommandStatus : CommandStatus
        {
            [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Commands.CommandStatus.#ctor(Nfield.Capi.Client.Core.Commands.CommandStatusCode,System.String)", Justification = "internal use only")]
            public CancelCommandStatus()
                : base(CommandStatusCode.Cancel, "Command has been cancelled")
            {
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "object is in fact immutable")]
        public static readonly CommandStatus EmptyStatus = new EmptyCommandStatus();

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "object is in fact immutable")]
        public static readonly CommandStatus OkStatus = new OkCommandStatus();

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "object is in fact immutable")]
        public static readonly CommandStatus CancelStatus = new CancelCommandStatus();
    }
}
