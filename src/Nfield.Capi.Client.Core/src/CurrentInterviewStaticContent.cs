/*
 * Carries the error messages and styles for the current interview, bound to its interface with
 * BindingBehavior.DoNotReuse; both properties stay null until assigned.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(ICurrentInterviewStaticContent), Behavior = BindingBehavior.DoNotReuse)]
    public class CurrentInterviewStaticContent : ICurrentInterviewStaticContent
    {
        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }

        public IEnumerable<Style> Styles { get; set; }
    }
}
