using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Threading
{
    /// <summary>
    /// Runs work in parallel.
    /// </summary>
    public interface IParallelHandler
    {
        /// <summary>
        /// Gets the parallel options.
        /// </summary>
        /// <param name="highParallelismDegree">The high parallelism degree.</param>
        /// <param name="mediumParallelismDegree">The medium parallelism degree.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        ParallelOptions GetParallelOptions(int highParallelismDegree, int mediumParallelismDegree,
            CancellationToken cancellationToken);

        /// <summary>
        /// Gets the parallel options.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        ParallelOptions GetParallelOptions(CancellationToken cancellationToken);

        /// <summary>
        /// Executes the specified collection in a parallel way.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="action">The action.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="memberName">Name of the member.</param>
        void Execute<T>(IList<T> collection, System.Action<T> action, CancellationToken cancellationToken, [CallerFilePath] string sourceFilePath = "", [CallerMemberName] string memberName = "") where T : class;

        /// <summary>
        /// Runs functionToExecute on each item.
        /// </summary>
        Task ExecuteAsync<T>(IList<T> collection, System.Func<T, Task> functionToExecute, CancellationToken cancellationToken) where T : class;

        /// <summary>
        /// degreeOfParallelism sets how many run at once.
        /// </summary>
        Task ExecuteAsync<T>(IList<T> collection, System.Func<T, Task> functionToExecute, int degreeOfParallelism, CancellationToken cancellationToken) where T : class;

        /// <summary>
        /// Runs each task factory.
        /// </summary>
        Task ExecuteAsync(IList<System.Func<Task>> tasks, CancellationToken cancellationToken);

        /// <summary>
        /// At most degreeOfParallelism tasks run at once.
        /// </summary>
        Task ExecuteAsync(IList<System.Func<Task>> tasks, int degreeOfParallelism, CancellationToken cancellationToken);
    }
}
