using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Threading;
using Xunit;

namespace Core.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// Without a sync mode setting the items run one at a time.
        /// </summary>
        [Fact]
        public async Task AFailingItemEndsAParallelRunWithAnError()
        {
            using (var host = new CoreHost())
            {
                var items = new List<string> { "a", "b", "c" };
                var run = host.Resolver.Resolve<IParallelHandler>().ExecuteAsync(items,
                    item => item == "a" ? Task.FromException(new InvalidOperationException()) : Task.CompletedTask, CancellationToken.None);

                Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
                await Assert.ThrowsAsync<CapiSyncFailedException>(() => run);
            }
        }
    }
}
