/*
 * Carries a command's outcome as a CommandStatus, and CommandResult<T> adds an optional typed
 * payload. Three shared instances, Ok, Cancel and Empty, are built from private subclasses tied to
 * the matching shared statuses, so callers reuse them instead of allocating new ones. Status has a
 * private setter, so a result keeps the status it was built with.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandResult
    {
        public CommandStatus Status { get; private set; }


        public CommandResult(CommandStatus status)
        {
            Status = status;
        }

        private sealed class OkCommandResult : CommandResult
        {
            public OkCommandResult()
                : base(CommandStatus.OkStatus)
            {
            }
        }

        private sealed class CancelCommandResult : CommandResult
        {
            public CancelCommandResult()
                : base(CommandStatus.CancelStatus)
            {
            }
        }

        private sealed class EmptyCommandResult : CommandResult
        {
            public EmptyCommandResult()
                : base(CommandStatus.EmptyStatus)
            {
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "class only has get properties and is immutable")]
        public static readonly CommandResult Ok = new OkCommandResult();

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "class only has get properties and is immutable")]
        public static readonly CommandResult Cancel = new CancelCommandResult();

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "class only has get properties and is immutable")]
        public static readonly CommandResult Empty = new EmptyCommandResult();
    }

    public class CommandResult<T> : CommandResult
    {
        public T Data { get; private set; }

        /// <summary>
        /// A result that carries data always has status Ok. The status-only constructor leaves Data
        /// at default(T), which suits failures such as ServerError.
        /// </summary>
        public CommandResult(T data)
            : base(CommandStatus.OkStatus)
        {
            Data = data;
        }

        public CommandResult(CommandStatus status)
            : base(status)
        {
        }
    }
}
