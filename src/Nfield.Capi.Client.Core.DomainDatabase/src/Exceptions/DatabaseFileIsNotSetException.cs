/*
 * An exception type with only a parameterless constructor, derived from SystemException.
 */
namespace Nfield.Capi.Client.Core.DomainDatabase.Exceptions
{
    using System;

    public class DatabaseFileIsNotSetException : SystemException
    {
        public DatabaseFileIsNotSetException() : base()
        {
        }
    }
}
