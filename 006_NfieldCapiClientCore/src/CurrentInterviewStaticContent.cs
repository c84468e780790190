/*
 * Shared holder for the current interview's error messages and styles, read and written through
 * ICurrentInterviewStaticContent; both are null until assigned.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(ICurrentInterviewStaticContent), Behavior = BindingBehavior.Shared)]
    internal class CurrentInterviewStaticContent : ICurrentInterviewStaticContent
    {
        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }
        public IEnumerable<Style> Styles { get; set; }
    }
}
