/*
 * Result with a payload: the data constructor always marks it Ok, and the status constructor
 * leaves Data at its default.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public class CommandResult< T > : CommandResult
    {
        public T Data { get; private set; }

        public CommandResult(T data) : base( CommandStatus.OkStatus )
        {
            Data = data;
        }

        public CommandResult(CommandStatus status) : base(status)
        {
        }

        /// <summary>
        /// The as-cast yields null when Data is not a T2; for example, asking a
        /// CommandResult&lt;string&gt; for an AddressAndQuotaViewModel gives null.
        /// </summary>
        public override T2 GetDataAs< T2 >()
        {
            return Data as T2;
        }
    }
}
