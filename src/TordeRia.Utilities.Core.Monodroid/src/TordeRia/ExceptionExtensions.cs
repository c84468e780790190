/*
 * Tests whether an exception, or anything nested inside it, is of type T.
 */
using System;

namespace TordeRia
{
    public static class ExceptionExtensions
    {
        public static Boolean IsOrContains<T>(this Exception exception)
        {
            if (exception is T)
                return true;

            // Each aggregated child is type-tested directly, but only the InnerException chain
            // (the first child, for an AggregateException) is followed recursively.
            if (exception is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    if (innerException is T)
                        return true;
                }
            }

            if(exception.InnerException != null)
                return IsOrContains<T>(exception.InnerException);

            return false;
        }
    }
}
