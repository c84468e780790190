/*
 * Contract for retrying a non-query or reader IDbCommand, and for retrying any action linearly.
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
