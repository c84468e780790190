/*
 * Gathers, before a download, what the client needs to decide about templates and surveys. That is
 * whether the default template is new or changed, the server template list, the byte size of what
 * would be downloaded, and, except on the first logon, the survey media list. The size adds the
 * default template size from the GetFileSizeOfDefaultTemplate cmdlet, which is 0 unless that
 * template changed, to the sizes of changed templates and changed themes.
 */
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;
using System.Linq;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Prepare data prior download of templates and surveyList.
    /// </summary>
    [CmdletDefinition("PrepareDownload")]
    internal class PrepareDownloadCmdlet : CmdletWithResultBaseAsync<DownloadData, PrepareDownloadCmdletParameters>
    {
        #region Private Members

        private readonly ITemplateWriter _templateWriter;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ICurrentUser _currentUser;

        #endregion

        #region Ctor

        public PrepareDownloadCmdlet(ITemplateWriter templateWriter, ICmdletInvoker cmdletInvoker, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(templateWriter, nameof(templateWriter));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _templateWriter = templateWriter;
            _cmdletInvoker = cmdletInvoker;
            _currentUser = currentUser;
        }

        #endregion

        #region Methods

        protected override async Task<DownloadData> ExecuteAsync(PrepareDownloadCmdletParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var downloadData = new DownloadData();

            var defaultTemplateHash = _currentUser.DefaultTemplateHash;
            // New means no default template is stored locally yet.
            downloadData.IsNewDefaultTemplate = (!_templateWriter.ExistsDefaultTemplate());
            downloadData.HasDefaultTemplateChanged = _templateWriter.HasDefaultTemplateChanged(defaultTemplateHash);
            downloadData.TemplateList = await _cmdletInvoker.GetServerTemplatesAsync(CancellationToken).ConfigureAwait(false);
            downloadData.TemplateSize = GetTemplateSize(downloadData.TemplateList.ToList());
            if (!parameters.IsInitialLogon)
            {
                // On initial logon this call is skipped and SurveysList keeps whatever value
                // DownloadData starts with.
                downloadData.SurveysList = await _cmdletInvoker.DetermineSurveysMediaDownloadFilesAsync(null, CancellationToken).ConfigureAwait(false);
            }

            return downloadData;
        }

        /// <summary>
        /// Example: a changed default template of 500 bytes, a changed template T1 of 1000 bytes
        /// with one changed theme of 200 and one unchanged theme of 300, and an unchanged T2 with
        /// no changed themes give 500 + 1000 + 200 = 1700.
        /// </summary>
        private long GetTemplateSize(List<TemplateInfo> templateInfoList)
        {
            long templateSize = 0;
            templateSize += _cmdletInvoker.GetFileSizeOfDefaultTemplate();
            templateInfoList.ForEach(template =>
            {
                // An unchanged template adds nothing itself, but its themes are still checked one
                // by one below.
                templateSize += template.HasTemplateChanged ? template.FileSize : 0;
                templateSize += GetThemeSize(template);
            });
            return templateSize;
        }

        private long GetThemeSize(TemplateInfo template)
        {
            // A theme counts when the template writer reports it changed for its name, template
            // name, domain id and MD5. A template without changed themes adds 0.
            return template.Themes.Where(theme => _templateWriter.HasThemeChanged(theme.ThemeName, theme.Template.TemplateName, theme.Template.DomainId, theme.ContentMD5)).Sum(t => t.FileSize);
        }

        #endregion
    }


}
