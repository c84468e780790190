/*
 * Offers a bare recovery screen where a user signs in and sends the device's encrypted client
 * database and captured media to the server. The upload runs in an AsyncTask: the background step
 * authenticates, uploads the database file, then decrypts and uploads each media file. Each status
 * change is packaged as an Action that the UI thread runs through OnProgressUpdate or
 * OnPostExecute. OnCreate builds the views in code, and OnResume prefills the domain and user name
 * from the last signed-in user.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Text.Method;
using Android.Widget;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Forms.Core;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;

namespace Nfield.Capi.Client
{
    /// <summary>
    /// Exported = true lets components outside the app start this activity with an intent.
    /// </summary>
    [Activity(Label = "Recover Database Activity", Name="nfield.capi.client.RecoverActivity", Exported = true)]
    public class RecoverActivity : LifecycleLoggingActivity
    {
        private TextView _domain;
        private TextView _username;
        private TextView _password;
        private TextView _message;

        /// <summary>
        /// Takes views in, reports progress as Actions and returns an Action, because only the UI
        /// thread may touch the views; the background method builds closures and never sets text
        /// itself.
        /// </summary>
        private class UploadDatabaseTask : AsyncTask<TextView, Action, Action>
        {
            [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
            [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId="Android.Widget.TextView.set_Text(System.String)")]
            [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
            protected override Action RunInBackground(params TextView[] textView)
            {
                Ensure.ArgumentNotNull(textView, "textView");
                
                // The array order is fixed by the Execute call in OnCreate: message view first,
                // then domain, user name and password.
                var message = textView[0];
                var domainName = textView[1].Text;
                var userName = textView[2].Text;
                var password = textView[3].Text;

                // PublishProgress hands the closure to OnProgressUpdate, which AsyncTask runs on
                // the UI thread.
                this.PublishProgress(() =>
                {
                    message.Text = "Signing in ...";
                });

                var logger = Nfield.Capi.Client.Forms.Core.Logger.Instance;
                var dependencyResolver = DependencyResolverProvider.Current;
                var httpClientSession = dependencyResolver.Resolve<IHttpClientSession>();
                // A missing or unusable server address ends the task before any sign-in is
                // attempted.
                var synchronizationUri = SynchronizationUri;
                if (synchronizationUri == null)
                {
                    return () => { message.Text = "Invalid server address"; };
                }

                // Built up front, but first used for the database upload after sign-in succeeds.
                var webClientObject = new WebClientObject(synchronizationUri.ToString(),
                    authenticationRequiredRequests: true, logger: logger,
                    retryUtility: dependencyResolver.Resolve<IRetryUtility>(),
                    settingsManager: dependencyResolver.Resolve<ISettingsManager>(),
                    httpClient: httpClientSession.HttpClientForApi, progressBar: null);

                var authenticationHandler = dependencyResolver.Resolve<IAuthenticationHandler>();
                // Checks the credentials against the local app first and contacts the server only
                // when that fails; the async server call is run synchronously because this method
                // already runs off the UI thread.
                var authenticationResult = authenticationHandler.AuthenticateToLocalApp(domainName, userName, password);
                if (authenticationResult.Status != AuthenticationStatus.Success)
                {
                    authenticationResult =
                        AsyncHelper.RunSync(() => authenticationHandler.AuthenticateToServerAsync(domainName, userName, password));
                }

                // At this point the result is the server's answer whenever the local check failed.
                if (authenticationResult.Status != AuthenticationStatus.Success)
                {
                    return () => { message.Text = "Unsuccessful sign in"; };
                }

                this.PublishProgress(() =>
                {
                    message.Text = "Uploading database ...";
                });

                // The database name is built from the current user's domain id with the invariant
                // culture, so it does not vary with the device locale; the file is sent as stored,
                // still encrypted.
                var id = RawDatabaseReader.GetDatabaseId(ClientData.CurrentUser.Current.DomainId);
                var databaseName = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "CAPI_{0}_encrypted", ClientData.CurrentUser.Current.DomainId);
                var databasePath = Application.Context.GetDatabasePath(databaseName).Path;
                var encryptionKey = ClientData.CurrentUser.Current.EncryptionKey;

                // The database id, the user's encryption key and the interviewer id travel in the
                // query string.
                var url = "RawClientDatabaseRecovery/?id={0}&encryptionKey={1}&interviewerId={2}"
                    .FormatInvariant(id, encryptionKey, ClientData.CurrentUser.Current.InterviewerId);

                try
                {
                    // A single attempt; any exception ends the task with the innermost message,
                    // and no media files are tried.
                    webClientObject.UploadFileWithRetries(url, databasePath, attempts: 1);
                }
                catch (Exception e)
                { 
                    return () => { message.Text = "Error uploading database: " + GetInnerMessage(e); };
                }

                this.PublishProgress(() =>
                {
                    message.Text = "Uploading media files ...";
                });

                var pathProvider = dependencyResolver.Resolve<IPathProvider>();
                var fileAccess = dependencyResolver.Resolve<IFileAccess>();
                var encryptionFacade = dependencyResolver.Resolve<IEncryptionFacade>();
                var clientSession = dependencyResolver.Resolve<IClientSession>();

                try
                {
                    // Each subfolder of the captured media path is treated as one survey, and only
                    // its direct files are read.
                    foreach (var survey in Directory.GetDirectories(pathProvider.CapturedMediaPath))
                    {
                        foreach (var filePath in Directory.GetFiles(survey))
                        {
                            // Files with the .hmac512 extension are skipped and every other file
                            // is decrypted and uploaded; the first failing file stops the loops
                            // and leaves the rest unsent.
                            if (!Path.GetExtension(filePath).OrdinalEquals(".hmac512"))
                            {
                                UploadFile(filePath, fileAccess, encryptionFacade, clientSession);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    return () => { message.Text = "Error uploading media files: " + GetInnerMessage(e); };
                }

                return () => { message.Text = "Done"; };
            }

            /// <summary>
            /// Only the first Action of each batch is run; each PublishProgress call above passes
            /// exactly one.
            /// </summary>
            protected override void OnProgressUpdate(params Action[] values)
            {
                Ensure.ArgumentNotNull(values, "values");
                values[0]();
            }

            protected override void OnPostExecute(Action result)
            {
                Ensure.ArgumentNotNull(result, "result");
                result();
            }

            /// <summary>
            /// Decrypts the whole file into memory with the current user's key and rewinds the
            /// stream so the upload reads it from the start. The survey id is the name of the
            /// file's folder, and the interview id is the file name up to its first underscore: a
            /// file named abc_1.jpg gives abc, and a name without an underscore is used whole.
            /// </summary>
            private static void UploadFile(string filePath, IFileAccess fileAccess, IEncryptionFacade encryptionFacade, IClientSession clientSession)
            {
                using (Stream encryptedFileStream = fileAccess.OpenRead(filePath))
                using (var decryptedStream = new MemoryStream())
                {
                    var key = ClientData.CurrentUser.Current.EncryptionKey;
                    encryptionFacade.Decrypt(key, encryptedFileStream, decryptedStream);
                    decryptedStream.Position = 0;

                    var surveyId = Path.GetFileName(Path.GetDirectoryName(filePath));
                    var interviewId = Path.GetFileName(filePath).Split(new[] { '_' }).First();
                    var fileName = Path.GetFileName(filePath);
                    var url = $"api/CapturedMediaRecovery/?surveyId={surveyId}&interviewId={interviewId}&fileName={fileName}";

                    clientSession.UploadStream(url: url, fileName: fileName, stream: decryptedStream);
                }
            }

            /// <summary>
            /// Prefers the message of an inner Java exception, then that of any other inner
            /// exception, then the exception's own message.
            /// </summary>
            private static string GetInnerMessage(Exception e)
            {
                var innerE = e.InnerException as Java.Lang.Exception;
                return innerE == null ? (e.InnerException ?? e).Message : innerE.Message;
            }

            private static Uri SynchronizationUri
            {
                get
                {
                    ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                    var url = preferences.GetString("api_url", string.Empty);
                    if (url == "Other")
                    {
                        url = preferences.GetString("api_edit_url", string.Empty);
                    }

                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                    {
                        if ((uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                            && Uri.TryCreate(uri, "/", out uri))
                        {
                            return uri;
                        }
                    }
                    else if (!url.StartsWith(@"http://", StringComparison.OrdinalIgnoreCase)
                        && !url.StartsWith(@"https://", StringComparison.OrdinalIgnoreCase)
                        && Uri.TryCreate(@"https://" + url, UriKind.Absolute, out uri)
                        && Uri.TryCreate(uri, "/", out uri))
                    {
                        return uri;
                    }

                    return null;
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId="Android.Widget.TextView.set_Text(System.String)")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Views are created in code with no layout resource; the password field masks its
            // input.
            _domain = new EditText(this) { Hint = "Domain" };
            _username = new EditText(this) { Hint = "Username" };
            _password = new EditText(this) { Hint = "Password", TransformationMethod = new PasswordTransformationMethod() };
            _message = new TextView(this);

            var uploadButton = new Button(this) { Text = "Upload!" };
            // Each click starts a fresh task, since an AsyncTask instance can be executed only
            // once.
            uploadButton.Click += (sender, e) =>
            {
                new UploadDatabaseTask().Execute(_message, _domain, _username, _password);
            };

            var linearLayout = new LinearLayout(this) { Orientation = Orientation.Vertical };
            linearLayout.AddView(_domain);
            linearLayout.AddView(_username);
            linearLayout.AddView(_password);
            linearLayout.AddView(uploadButton);
            linearLayout.AddView(_message);

            SetContentView(linearLayout);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Prefills the domain and user name on every resume when a last signed-in user is
            // known; the password is never filled in.
            var user = RawDatabaseReader.LastLoggedInUser;
            if (user != null)
            {
                _domain.Text = user.DomainName;
                _username.Text = user.UserName;
            }
        }
    }
}
