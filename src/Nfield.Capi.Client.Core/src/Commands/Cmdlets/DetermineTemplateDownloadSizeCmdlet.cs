/*
 * Estimates the bytes of template data to download. It adds the file size of the default template,
 * the file size of each server template that has changed, and the sizes of its themes whose
 * content MD5 differs according to the template writer.
 */
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DetermineTemplateDownloadSize")]
    internal class DetermineTemplateDownloadSizeCmdlet : CmdletWithResultBaseAsync<long>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ITemplateWriter _templateWriter;
        public DetermineTemplateDownloadSizeCmdlet(
            ICmdletInvoker cmdletInvoker,
            ITemplateWriter templateWriter)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(templateWriter, nameof(templateWriter));

            _cmdletInvoker = cmdletInvoker;
            _templateWriter = templateWriter;
        }

        protected override async Task<long> ExecuteAsync()
        {
            long templateSize = 0;

            templateSize += _cmdletInvoker.GetFileSizeOfDefaultTemplate();

            var templates = (await _cmdletInvoker.GetServerTemplatesAsync(CancellationToken).ConfigureAwait(false))?.ToList();

            // When the server returns no template list, only the default template's size is
            // counted.
            if (templates == null)
            {
                return templateSize;
            }

            foreach (TemplateInfo template in templates)
            {
                if (template.HasTemplateChanged)
                {
                    templateSize += template.FileSize;
                }

                // Themes are checked even when their template is unchanged. For example, an
                // unchanged template of 500 bytes with a changed 30-byte theme and an unchanged
                // 20-byte theme adds just 30.
                templateSize += template.Themes
                  .Where(theme => _templateWriter.HasThemeChanged(theme.ThemeName, theme.Template.TemplateName, theme.Template.DomainId, theme.ContentMD5))
                  .Sum(t => t.FileSize);
            }

            return templateSize;
        }
    }
}
