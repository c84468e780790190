/*
 * Hands out one shared client session and resolves a new one lazily whenever none is held. It
 * listens for that session's SessionClosed event, so a disposed session is dropped and the next
 * CurrentSession call resolves a fresh one.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(IClientSessionProvider), Behavior = BindingBehavior.Singleton)]
    internal class ClientSessionProvider : IClientSessionProvider
    {
        private readonly IDependencyResolver _resolver;

        private IClientSession _currentSession;

        public ClientSessionProvider(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");

            _resolver = resolver;
        }

        public IClientSession CurrentSession
        {
            get
            {
                return _currentSession ?? (_currentSession = this.CreateSession());
            }
        }

        /// <summary>
        /// Only forgets the reference; the session is neither cancelled nor disposed and keeps its
        /// SessionClosed subscription.
        /// </summary>
        public void Clear()
        {
            _currentSession = null;
        }

        public void CancelCurrentSession()
        {
            if (_currentSession == null)
            {
              return;
            }

            _currentSession.Cancel();
        }

        private IClientSession CreateSession()
        {
            IClientSession session = _resolver.Resolve<IClientSession>();
            session.SessionClosed += this.HandleSessionClosed;
            return session;
        }

        private void HandleSessionClosed(object sender, EventArgs e)
        {
            var session = (IClientSession)sender;
            session.SessionClosed -= this.HandleSessionClosed;
            _currentSession = null;
        }
    }
}
