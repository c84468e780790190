/*
 * Describes a file by name, hash and size, with an optional shared-access URL kept as a string.
 * The three constructors differ only in how that URL is supplied.
 */
using System;
using Newtonsoft.Json;
using TordeRia;

namespace Nfield.Capi.Client.Core
{
    public class FileWithHash
    {
        public string FileName { get; private set; }

        public string Hash { get; private set; }

        public long Size { get; private set; }

        public string SharedAccessUrl { get; set; }

        public FileWithHash(string fileName, string hash, long size)
        {
            FileName = fileName;
            Hash = hash;
            Size = size;
            SharedAccessUrl = null;
        }

        /// <summary>
        /// Json.NET uses this overload when deserializing, so a missing URL property arrives as
        /// null instead of failing.
        /// </summary>
        [JsonConstructor]
        public FileWithHash(string fileName, string hash, long size, string sharedAccessUrl)
        {
            FileName = fileName;
            Hash = hash;
            Size = size;
            SharedAccessUrl = sharedAccessUrl;
        }

        /// <summary>
        /// Unlike the string overload, this one rejects a null Uri; the URL is stored through
        /// ToString.
        /// </summary>
        public FileWithHash(string fileName, string hash, long size, Uri sharedAccessUrl)
        {
            Ensure.ArgumentNotNull(sharedAccessUrl, nameof(sharedAccessUrl));

            FileName = fileName;
            Hash = hash;
            Size = size;
            SharedAccessUrl = sharedAccessUrl.ToString();
        }
    }
}
