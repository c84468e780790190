// Stands in for Nancy's default bootstrapper over TinyIoC.
using System;
using Nancy.Bootstrapper;
using TinyIoC;

namespace Nancy
{
    public abstract class DefaultNancyBootstrapper : NancyBootstrapperBase<TinyIoCContainer>
    {
        protected override TinyIoCContainer GetApplicationContainer() => new TinyIoCContainer();

        protected override void Register(TinyIoCContainer container, Type registerType, Type implementationType, bool singleton)
        {
            var options = container.Register(registerType, implementationType);
            if (!singleton)
            {
                options.AsMultiInstance();
            }
        }

        protected override object Resolve(TinyIoCContainer container, Type type) => container.Resolve(type);
    }
}
