namespace Nfield.Capi.Client.Core.Communication
{
    using System.Diagnostics.CodeAnalysis;
    using global::Java.Net;
    using TordeRia;

    /// <summary>
    /// Extension methods for the Java URLConnection
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "URL", Justification = "Based on Android name")]
    internal static class URLConnectionExtensions
    {
        /// <summary>
        /// Adds the header.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="headerName">Name of the header.</param>
        /// <param name="value">The value.</param>
        public static void AddHeader(this URLConnection connection, string headerName, string value)
        {
            // Thin wrapper that throws on a null connection before setting the request property,
            // which replaces any existing value for that name.
            Ensure.ArgumentNotNull(connection, "connection");
            connection.SetRequestProperty(headerName, value);
        }
    }
}
