/*
 * Holds the current interview's error messages and styles as settable sequences.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace Nfield.Capi.Client.Core
{
    public interface ICurrentInterviewStaticContent
    {
        IEnumerable<ErrorMessage> ErrorMessages { get; set; }
        IEnumerable<Style> Styles { get; set; }
    }
}
