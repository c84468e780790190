/*
 * Pairs a possibly null app version with its download page.
 */
using System;

namespace Nfield.Capi.Client.Core
{
    public class CapiVersionInfo
    {
        public Version Version { get; set; }
        public string DownloadUrl { get; set; }
    }
}
