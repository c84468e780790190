/*
 * Internal retry contract shaped like ICapiRepositoryRetry, but each call passes a maximum number
 * of attempts and a starting interval in milliseconds.
 */
using System;
using System.Data;


namespace Nfield.Capi.Client.Core.Utilities
{
    internal interface ISqlcipherRetry
    {
        int RetryNonQuery(IDbCommand command, int maxAttempts, int startMillisecondsInterval);

        IDataReader RetryReader(IDbCommand command, int maxAttempts, int startMillisecondsInterval);

        void RetryLinear(Action action, int maxAttempts, int startMillisecondsInterval); 
    }
}
