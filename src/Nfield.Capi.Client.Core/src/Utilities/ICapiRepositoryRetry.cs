/*
 * Retries IDbCommand execution as a non-query or a reader, and retries any Action linearly.
 */
using System;
using System.Data;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ICapiRepositoryRetry
    {
        int RetryNonQuery(IDbCommand command);

        IDataReader RetryReader(IDbCommand command);

        void RetryLinear(Action action);
    }
}
