/*
 * Processes a command chosen either by name with a callback id or by Type, with parameters as a
 * string or none.
 */
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    public interface ICommandProcessor
    {
        CommandResult ProcessCommand( string commandName, string commandParameters, string callbackId );
        CommandResult ProcessCommand( Type commandType, string commandParameters );
        CommandResult ProcessCommand( Type commandType );
    }
}
