/*
 * Uploads the current domain's database file and then the master database file, one after the
 * other. ExecuteAsync awaits UploadDomainDatabase before UploadMasterDatabase, and each one
 * catches and logs its own failures. As a result, a failed domain upload never prevents the master
 * upload, and neither failure escapes the command. Both go through UploadDatabase, which looks up
 * the database id for the current user's domain and streams the file from disk. The raw interview
 * result log is cleared only when the domain upload returns without an exception.
 */
using System;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadDatabase")]
    internal sealed class UploadDatabaseCmdlet : CmdletBaseAsync
    {
        private readonly IRawClientDatabaseClient _rawClientDatabaseClient;

        private readonly ILogger _log;

        private readonly IDatabaseRegistry _databaseRegistry;

        private readonly IRawInterviewResultRepository _rawInterviewResultRepository;

        private readonly IDomainsRepository _domainsRepository;

        private readonly IFileAccess _fileAccess;

        private readonly IProgressBar _progressBar;

        private readonly ICurrentUser _currentUser;

        public UploadDatabaseCmdlet(ILogger log, IRawClientDatabaseClient rawClientDatabaseClient, IDatabaseRegistry databaseRegistry, IRawInterviewResultRepository rawInterviewResultRepository,
                                    IDomainsRepository domainsRepository, IFileAccess fileAccess, IProgressBar progressBar, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(rawClientDatabaseClient, nameof(rawClientDatabaseClient));
            Ensure.ArgumentNotNull(databaseRegistry, nameof(databaseRegistry));
            Ensure.ArgumentNotNull(rawInterviewResultRepository, nameof(rawInterviewResultRepository));
            Ensure.ArgumentNotNull(domainsRepository, nameof(domainsRepository));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            this._log = log.ForContext(this.GetType());
            this._rawClientDatabaseClient = rawClientDatabaseClient;
            this._databaseRegistry = databaseRegistry;
            this._rawInterviewResultRepository = rawInterviewResultRepository;
            this._domainsRepository = domainsRepository;
            this._fileAccess = fileAccess;
            this._progressBar = progressBar;
            this._currentUser = currentUser;
        }

        protected override async Task ExecuteAsync()
        {
            await this.UploadDomainDatabase().ConfigureAwait(false);
            await this.UploadMasterDatabase().ConfigureAwait(false);
        }

        private async Task UploadDomainDatabase()
        {
            try
            {
                // ClearLog runs only when the upload call returns normally; any exception skips it
                // and leaves the log in place.
                await this.UploadDatabase(this._databaseRegistry.CurrentDomainDatabase.Path).ConfigureAwait(false);
                this._rawInterviewResultRepository.ClearLog();
            }
            catch (ApiException ex)
            {
                // An ApiException carrying a 2xx status is treated as no error and nothing is
                // logged. ClearLog is still skipped, because the exception was raised before that
                // call.
                if (200 <= ex.StatusCode && ex.StatusCode < 300)
                {
                    return;
                }

                this._log.Warning("Unable to upload domain database, logs will be kept locally");
                this._log.Debug(ex, "Exception during domain database upload");
            }
            catch (Exception ex)
            {
                // Any other failure is logged as a warning, with the exception details kept at
                // debug level.
                this._log.Warning("Unable to upload domain database, logs will be kept locally");
                this._log.Debug(ex, "Exception during domain database upload");
            }
        }

        private async Task UploadMasterDatabase()
        {
            try
            {
                // Unlike the domain upload, a successful master upload changes no local state.
                await this.UploadDatabase(this._databaseRegistry.MasterDatabase.Path).ConfigureAwait(false);
            }
            catch (ApiException ex)
            {
                if (200 <= ex.StatusCode && ex.StatusCode < 300)
                {
                    return;
                }

                this._log.Warning("Unable to upload master database, logs will be kept locally");
                this._log.Debug(ex, "Exception during master database upload");
            }
            catch (Exception ex)
            {
                this._log.Warning("Unable to upload master database, logs will be kept locally");
                this._log.Debug(ex, "Exception during master database upload");
            }
        }

        /// <summary>
        /// Posts the file at path for the current user's domain. With no domain id it logs at debug
        /// level and returns normally, which UploadDomainDatabase treats like a success, so the log
        /// is cleared. If FindDomain yields null, a null database id is posted.
        /// </summary>
        private async Task UploadDatabase(string path)
        {
            var domainId = this._currentUser?.DomainId;
            if (string.IsNullOrEmpty(domainId))
            {
                this._log.Debug("_currentUser or DomaindId is null trying to upload the database: " + path);
                return;
            }

            var domain = this._domainsRepository.FindDomain(domainId);
            using (var content = this._fileAccess.OpenRead(path))
            {
                // The length is read before the post, so the final progress value is the file size
                // even after the stream has been consumed.
                var dbsize = content.Length;
                this._progressBar.OnUploadFileProgress(0);
                await this._rawClientDatabaseClient.PostAsync(domain?.DatabaseId, new FileParameter(content), this.CancellationToken).ConfigureAwait(false);
                this._progressBar.OnUploadFileProgress(dbsize);
            }
        }
    }
}
