using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TordeRia
{
    public static class ResourceLoader
    {
        /// <summary>
        /// Reads an embedded resource whose manifest name is resourceName or ends with
        /// "." + resourceName; throws FileNotFoundException when the assembly holds none.
        /// </summary>
        public static byte[] GetEmbeddedResourceBytes(Assembly assembly, string resourceName)
        {
            Ensure.ArgumentNotNull(assembly, "assembly");
            Ensure.ArgumentNotNullOrEmptyString(resourceName, "resourceName");

            var manifestName = assembly.GetManifestResourceNames()
                .FirstOrDefault(name => name == resourceName || name.EndsWith("." + resourceName, StringComparison.Ordinal));
            if (manifestName == null)
            {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture,
                    "Embedded resource '{0}' not found in {1}", resourceName, assembly.FullName));
            }

            using (var stream = assembly.GetManifestResourceStream(manifestName))
            using (var memory = new MemoryStream())
            {
                // The resource is held twice: once in the MemoryStream and once in the array that
                // ToArray copies out.
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
