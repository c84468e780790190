/*
 * Declares private static fields typed as five Java exception classes. The fields are never
 * assigned or read, but referencing the types keeps the linker from removing them from the app.
 */
namespace Nfield.Capi.Client
{
    using System.Diagnostics.CodeAnalysis;
    using Java.IO;
    using Java.Net;
    using Java.Security.Cert;
    using Javax.Net.Ssl;

    /// <summary>
    /// Static class with no members but the fields, so it is never instantiated and is only a place
    /// for the type references.
    /// </summary>
    public static class IncludesForLinker
    {
        #region Usage: Use Cert service
        // **** Fix for issue: Android 7 Crashes when using "certService.Get" and "certService.Parse"
        // According to https://bugzilla.xamarin.com/show_bug.cgi?id=51859
        // The linker is removing Java.IO.FileNotFoundException
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        static readonly UnknownHostException UnknownHostException;
        /// <summary>
        /// Each attribute silences the analyzer rule for an unread private field, since these
        /// fields exist only to reference their types.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        static readonly SocketTimeoutException SocketTimeoutException;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        static readonly SSLHandshakeException SslHandshakeException;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        static readonly CertificateException CertificateException;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        static readonly FileNotFoundException FileNotFoundException;
        #endregion
    }
}
