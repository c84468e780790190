/*
 * A database known by its path that opens new ADO.NET connections.
 */
using System.Data;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IDatabase
    {
        string Path { get; }
        IDbConnection CreateConnection();
    }
}
