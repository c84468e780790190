/*
 * Declares the app bootstrapper as a subclass of CapiClientBootstrapper that adds no members. Its
 * empty constructor runs only the base parameterless constructor, so all of its setup comes from
 * the base class.
 */
using Newtonsoft.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Interviewing;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public class CapiClientAppBootstrapper : CapiClientBootstrapper
    {
        public CapiClientAppBootstrapper()
        {
        }

    }
}
