/*
 * A disposable meter that takes a path plus brand, model and version strings at initialization,
 * starts under an id, and halts.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IPerformanceMeter : IDisposable
    {
        Task InitializeAsync(string path, string brand, string model, string version, CancellationToken cancellationToken);

        Task StartAsync(string id, CancellationToken cancellationToken);

        Task HaltAsync(CancellationToken cancellationToken);
    }
}
