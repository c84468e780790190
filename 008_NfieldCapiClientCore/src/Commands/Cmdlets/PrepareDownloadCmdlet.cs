/*
 * Gathers what a download step needs into one DownloadData: whether the default template differs
 * from the hash stored for the current user, the template list from the server, and, except on
 * initial logon, the media files to download for every survey. Each part comes from a separate
 * call, made in that order.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets

{
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;

    [CmdletDefinition(CmdletNames.PrepareDownload)]
    internal class PrepareDownloadCmdlet : CmdletWithResultBase<DownloadData, PrepareDownloadCmdletParameters>
    {
        private readonly ITemplateWriter _templateWriter;
        private readonly ICmdletInvoker _cmdletInvoker;

        public PrepareDownloadCmdlet(
            ITemplateWriter templateWriter,
            ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(templateWriter, "templateWriter");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            _templateWriter = templateWriter;
            _cmdletInvoker = cmdletInvoker;
        }

        protected override DownloadData Execute(PrepareDownloadCmdletParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var downloadData = new DownloadData();

            var defaultTemplateHash = CurrentUser.Current.DefaultTemplateHash;
            // The stored hash of the current user is compared by the template writer against the
            // default template.
            downloadData.HasDefaultTemplateChanged = _templateWriter.HasDefaultTemplateChanged(defaultTemplateHash);

            downloadData.TemplateList = _cmdletInvoker.GetServerTemplates();

            // No need to determine surveys if User is initially logon
            if (!parameters.IsInitialLogon)
            {
                // A null survey id asks for every survey; the DetermineSurveysMediaDownloadFiles
                // cmdlet takes its all-surveys branch for a null or empty id. On initial logon
                // SurveysList keeps its default value.
                downloadData.SurveysList = _cmdletInvoker.DetermineSurveysMediaDownloadFiles(null);
            }

            return downloadData;
        }
    }
}
