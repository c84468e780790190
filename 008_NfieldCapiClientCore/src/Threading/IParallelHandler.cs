/*
 * Contract for running an action over each item of a list of reference types in parallel, using
 * ParallelOptions built from high and medium parallelism degrees or from defaults. It is
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Nfield.Capi.Client.Core.Threading
{
    public interface IParallelHandler : IDisposable
    {
        ParallelOptions GetParallelOptions(int highParallelismDegree, int mediumParallelismDegree);

        ParallelOptions GetParallelOptions();

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for the Caller Info attributes")]
        void Execute<T>(IList<T> collection, Action<T> action, [CallerFilePath]string sourceFilePath = "", [CallerMemberName]string memberName = "") where T : class; 

        void Execute<T>(IList<T> collection, Action<T> action, ParallelOptions parallelOptions) where T : class;

        /// <summary>
        /// This overload takes the invoker as an explicit string together with the options.
        /// </summary>
        void Execute<T>(IList<T> collection, Action<T> action, string invoker, ParallelOptions parallelOptions) where T : class;
    }
}
