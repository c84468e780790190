/*
 * Lists the files in a survey's subfolder of a caller-supplied path, giving an empty sequence when
 * that subfolder does not exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetLocalMedia")]
    internal sealed class GetLocalMediaCmdlet : CmdletWithResultBase<IEnumerable<string>, GetLocalMediaParameters>
    {
        private readonly IFileAccess _fileAccess;

        public GetLocalMediaCmdlet(IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            this._fileAccess = fileAccess;
        }

        protected override IEnumerable<string> Execute(GetLocalMediaParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string surveyId = parameters.SurveyId;
            string itemPath = Path.Combine(parameters.Path, surveyId);

            // The existence check lets a survey with no local media return an empty sequence
            // without calling GetFiles on a missing folder; the .md5 argument is handed to
            // GetFiles, which decides how files with that extension are treated.
            if (!this._fileAccess.FolderExists(itemPath))
            {
                return Enumerable.Empty<string>();
            }

            return this._fileAccess.GetFiles(itemPath, ".md5");
        }
    }
}
