/*
 * Downloads the template list from the server and marks each template, and each of its themes,
 * with whether the local copy differs according to the template writer's comparison against the
 * server's ContentMD5 values. The same downloaded array is returned with its flags set.
 */
using System.Collections.Generic;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetServerTemplates")]
    internal sealed class GetServerTemplatesCmdlet : CmdletWithResultBase<IEnumerable<TemplateInfo>>
    {
        private readonly IClientSession _clientSession;
        private readonly ITemplateWriter _templateWriter;

        public GetServerTemplatesCmdlet(IClientSessionProvider clientSessionProvider, ITemplateWriter templateWriter)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(templateWriter, "templateWriter");

            // The session is read once at construction, so this instance keeps using that session
            // even if the provider's current session changes later.
            this._clientSession = clientSessionProvider.CurrentSession;
            this._templateWriter = templateWriter;
        }

        protected override IEnumerable<TemplateInfo> Execute()
        {
            TemplateInfo[] result = this._clientSession.DownloadData<TemplateInfo[]>("Templates");
            foreach (TemplateInfo template in result)
            {
                template.HasTemplateChanged = this._templateWriter.HasTemplateChanged(template.TemplateName, template.DomainId, template.ContentMD5);
                
                foreach (ThemeInfo theme in template.Themes)
                {
                    // Each theme is checked under its own Template's name but with the outer
                    // template's DomainId.
                    theme.HasThemeChanged = this._templateWriter.HasThemeChanged(theme.ThemeName, theme.Template.TemplateName, template.DomainId, theme.ContentMD5);
                }
            }

            return result;
        }
    }
}
