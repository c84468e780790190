/*
 * Starts Android activities for a result and routes each result back to the callback registered
 * under its request code. StartActivity stores the callback and then launches through the client
 * activity that the resolver currently returns. EndActivity looks the code up, removes it and
 * invokes the callback.
 */
namespace Nfield.Capi.Client.Core.UI
{
    using System;
    using System.Collections.Generic;

    using global::Android.App;

    using Nfield.Capi.Client.Core.Android;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IActivityStarter), Behavior = BindingBehavior.Singleton)]
    public class ActivityStarter : IActivityStarter
    {
        private readonly IDependencyResolver _resolver;

        /// <summary>
        /// Holds pending requests. Typically there ever is only one.
        /// </summary>
        private readonly Dictionary<int, Action<Result, IIntent>> _activityResultCallbacks
            = new Dictionary<int, Action<Result, IIntent>>();

        public ActivityStarter(IDependencyResolver resolver)
        {
            Ensure.ArgumentNotNull(resolver, "resolver");
            _resolver = resolver;
        }

        private ICapiClientActivity Activity
        {
            get
            {
                // Resolved on each access, so each launch goes through whatever activity the
                // resolver returns at that moment.
                return _resolver.Resolve<ICapiClientActivity>();
            }
        }

        public void StartActivity(IIntent intent, int requestCode, Action<Result, IIntent> onCompleted)
        {
            Ensure.ArgumentNotNull(intent, "intent");
            // Dictionary.Add throws ArgumentException while the same code is still pending, so a
            // code cannot be reused before its result arrives. The callback is stored before the
            // launch so the result can find it.
            _activityResultCallbacks.Add(requestCode, onCompleted);
            Activity.StartActivityForResult(intent, requestCode);
        }

        public void EndActivity(int requestCode, Result resultCode, IIntent data)
        {
            if (_activityResultCallbacks.ContainsKey(requestCode))
            {
                var callback = _activityResultCallbacks[requestCode];
                // Removed before the call, so the callback may start a new activity under the same
                // code. Unknown codes and null callbacks are ignored.
                _activityResultCallbacks.Remove(requestCode);
                if (callback != null)
                {
                    callback(resultCode, data);
                }
            }
        }
    }
}
