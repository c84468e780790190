/*
 * Reports the stored size of the current user's default template when the template writer says it
 * differs from the recorded hash, and 0 when it has not changed.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetFileSizeOfDefaultTemplate")]
    internal class GetFileSizeOfDefaultTemplateCmdlet : CmdletWithResultBase<long>
    {
        private readonly ITemplateWriter _templateWriter;

        public GetFileSizeOfDefaultTemplateCmdlet(ITemplateWriter templateWriter)
        {
            Ensure.ArgumentNotNull(templateWriter, "templateWriter");

            this._templateWriter = templateWriter;
        }

        protected override long Execute()
        {
            // CurrentUser.Current is read without a null check, so it must be set before this
            // cmdlet runs.
            string hash = CurrentUser.Current.DefaultTemplateHash;

            return this._templateWriter.HasDefaultTemplateChanged(hash)
                ? CurrentUser.Current.DefaultTemplateSize
                : 0;
        }
    }
}
