/*
 * Holds one flag for whether templates are loaded, shared as a singleton and reachable across
 * application domains through remoting.
 */
using System;
using System.CodeDom.Compiler;
using TordeRia.DependencyInjection;
using TordeRia;
using Serilog;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.Core.Gps;
using TordeRia.Nfield.Interviewing.Interview;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(IInterviewServiceState), Behavior = BindingBehavior.Singleton)]
    public class InterviewServiceState : MarshalByRefObject, IInterviewServiceState
    {        
        public void Initialize()
        {
            this.TemplatesLoaded = false;
        }

        public bool TemplatesLoaded { get; set; }
        
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting lifetime never expires, so the object stays
            // reachable for as long as its domain lives.
            return null;
        }
    }
}
