/*
 * Declares the contracts for reaching the master and per-domain databases, plus the SQLite result
 * code that the busy-retry checks use.
 */
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IDatabase
    {
        string Path { get; }
        IDbConnection CreateAndOpenConnection();
        void OpenConnection(DbContext dbContext);
    }

    public interface IDatabaseRegistry
    {
        IDatabase MasterDatabase { get; }
        IDatabase CurrentDomainDatabase { get; }
        void InitializeDomainDatabase(string domainId, string encryptionKey);
        void RemoveDomain(string domainId);
    }

    public static class SqlLiteErrorCode
    {
        /// <summary>
        /// SQLite's SQLITE_BUSY result code, raised when the database is locked by another
        /// connection.
        /// </summary>
        public const int Busy = 5;
    }
}
