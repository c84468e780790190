/*
 * Holds one process-wide in-memory cache, built once by the static constructor, which scans for
 * expired entries every two minutes.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public static class MemoryCacheProvider
    {
        public static IMemoryCache MemoryCache { get; private set; }

        static MemoryCacheProvider()
        {
            MemoryCache = new MemoryCache(new MemoryCacheOptions { ExpirationScanFrequency = TimeSpan.FromMinutes(2.0) });
        }
    }
}
