/*
 * Disposable performance meter, initialised with a path and device details, then started by id and
 * halted.
 */
using System;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ICapiPerformanceMeter : IDisposable
    {
        void Initialize(string path, string brand, string model, string version);
        void Start(string id);
        void Halt();
    }
}
