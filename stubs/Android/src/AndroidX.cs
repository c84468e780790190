// Stand-in for AndroidX's FragmentActivity, Fragment, FragmentManager and AppCompatActivity:
// fragments placed in a container view of their activity follow the activity's resume, pause
// and destroy.
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }

        public Android.Content.Context Context => Activity;

        public View View { get; internal set; }

        internal bool IsResumedByManager { get; set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<(int ContainerViewId, Fragment Fragment)> _replacements = new();

        internal FragmentTransaction(FragmentManager manager) => _manager = manager;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _replacements.Add((containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// Replaces at once, returns the count and may run again; AndroidX schedules the commit on
        /// the main thread, returns a back stack id or a negative number, and throws if committed
        /// twice.
        /// </summary>
        public int Commit()
        {
            foreach (var (containerViewId, fragment) in _replacements)
            {
                _manager.Replace(containerViewId, fragment);
            }
            return _replacements.Count;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();

        internal FragmentManager(FragmentActivity activity) => _activity = activity;

        public IList<Fragment> Fragments => _fragments.Values.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Fragments get no attach, create, start or stop calls here, unlike AndroidX.
        /// </summary>
        internal void Replace(int containerViewId, Fragment fragment)
        {
            var container = _activity.FindViewById<ViewGroup>(containerViewId);
            if (_fragments.TryGetValue(containerViewId, out var old))
            {
                Pause(old);
                old.OnDestroy();
                if (old.View != null)
                {
                    container?.RemoveView(old.View);
                }
            }

            _fragments[containerViewId] = fragment;
            fragment.Activity = _activity;
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null);
            if (fragment.View != null)
            {
                container?.AddView(fragment.View);
            }
            fragment.OnViewCreated(fragment.View, null);
            if (_activity.IsResumedForFragments)
            {
                Resume(fragment);
            }
        }

        internal void DispatchResume()
        {
            foreach (var fragment in _fragments.Values.ToList())
            {
                Resume(fragment);
            }
        }

        internal void DispatchPause()
        {
            foreach (var fragment in _fragments.Values.ToList())
            {
                Pause(fragment);
            }
        }

        internal void DispatchDestroy()
        {
            foreach (var fragment in _fragments.Values.ToList())
            {
                fragment.OnDestroy();
            }
            _fragments.Clear();
        }

        private static void Resume(Fragment fragment)
        {
            if (!fragment.IsResumedByManager)
            {
                fragment.IsResumedByManager = true;
                fragment.OnResume();
            }
        }

        private static void Pause(Fragment fragment)
        {
            if (fragment.IsResumedByManager)
            {
                fragment.IsResumedByManager = false;
                fragment.OnPause();
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

        public FragmentManager SupportFragmentManager { get; }

        internal bool IsResumedForFragments { get; private set; }

        protected override void OnResume()
        {
            base.OnResume();
            IsResumedForFragments = true;
            SupportFragmentManager.DispatchResume();
        }

        protected override void OnPause()
        {
            IsResumedForFragments = false;
            SupportFragmentManager.DispatchPause();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchDestroy();
            base.OnDestroy();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}
