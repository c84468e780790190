/*
 * Declares static fields typed as Android Java binding exceptions (unknown host, socket timeout,
 * SSL handshake, certificate and file-not-found). Nothing in the class reads these fields or
 * assigns them, so each stays null. The static references keep those binding types from being
 * trimmed out of the Android build.
 */
#nullable disable

#pragma warning disable

namespace Nfield.Capi.Client
{
    public static class IncludesForLinker
    {
        /// <summary>
        /// Each field carries this suppression because the analyzer flags private fields that are
        /// never read.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields")]
        readonly static global::Java.Net.UnknownHostException UnknownHostException;

        /// <summary>
        /// The same pattern applies to every field below: one referenced type per field.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields")]
        readonly static global::Java.Net.SocketTimeoutException SocketTimeoutException;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields")]
        readonly static global::Javax.Net.Ssl.SSLHandshakeException SslHandshakeException;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields")]
        readonly static global::Java.Security.Cert.CertificateException CertificateException;

        /// <summary>
        /// To keep another Java exception type, add a field of that type with the same attribute.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields")]
        readonly static global::Java.IO.FileNotFoundException FileNotFoundException;
    }
}
