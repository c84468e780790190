/*
 * Keeps one sync plugin for the singleton provider. The plugin is created on first read and
 * dropped when the session it was created under closes, so the next read builds a fresh plugin.
 * The setter lets a caller replace the current plugin directly.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    using System;

    using Nfield.Capi.Client.Core.Communication;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(ISyncPluginProvider), Behavior = BindingBehavior.Singleton)]
    internal class SyncPluginProvider : ISyncPluginProvider
    {
        private readonly IDependencyResolver _resolver;
        private ISyncPlugin _currentSyncPlugin;

        public SyncPluginProvider(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");
            this._resolver = resolver;
        }

        public ISyncPlugin CurrentSyncPlugin
        {
            get
            {
                // A null field, whether at start or after a session close, triggers creation on
                // this read.
                return this._currentSyncPlugin ?? (this._currentSyncPlugin = this.CreateSyncPlugin());
            }

            // The syncing screen sets itself, so the sync reports its progress to that screen.
            set
            {
                // A plugin assigned here registers no session handler of its own. It stays until
                // replaced, or until a session hooked by an earlier CreateSyncPlugin closes.
                this._currentSyncPlugin = value;
            }
        }

        private ISyncPlugin CreateSyncPlugin()
        {
            var currentSession = this._resolver.Resolve<IClientSessionProvider>().CurrentSession;
            var syncPlugin = this._resolver.Resolve<ISyncPlugin>();

            // Hooks the session current at creation, so its closing clears the cached plugin.
            currentSession.SessionClosed += this.HandleSessionClosed;

            return syncPlugin;
        }

        /// <summary>
        /// The sender is cast to IClientSession, so the event must be raised with the session as
        /// sender. Unsubscribing first means each session clears the plugin at most once through
        /// this handler.
        /// </summary>
        private void HandleSessionClosed(object sender, EventArgs e)
        {
            ((IClientSession)sender).SessionClosed -= this.HandleSessionClosed;
            this._currentSyncPlugin = null;
        }
    }
}
