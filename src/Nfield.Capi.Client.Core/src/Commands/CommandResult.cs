/*
 * Base result that carries only a CommandStatus. The shared Ok, Cancel and Empty instances wrap
 * the matching shared statuses and are reused rather than allocated for each command.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandResult
    {
        public static readonly CommandResult Ok = new OkCommandResult();

        public static readonly CommandResult Cancel = new CancelCommandResult();

        public static readonly CommandResult Empty = new EmptyCommandResult();

        public CommandStatus Status { get; private set; }

        /// <summary>
        /// The base result holds no data, so this returns null for any T, and
        /// CommandResult&lt;T&gt; overrides it.
        /// </summary>
        public virtual T GetDataAs< T >() where T : class
        {
            return default( T );
        }

        public CommandResult(CommandStatus status)
        {
            Status = status;
        }

        private sealed class OkCommandResult : CommandResult
        {
            public OkCommandResult() : base(CommandStatus.OkStatus)
            {
            }
        }

        private sealed class CancelCommandResult : CommandResult
        {
            public CancelCommandResult() : base(CommandStatus.CancelStatus)
            {
            }
        }

        private sealed class EmptyCommandResult : CommandResult
        {
            public EmptyCommandResult() : base(CommandStatus.EmptyStatus)
            {
            }
        }
    }
}
