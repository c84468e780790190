// Stand-in for Android.Views: views and view groups (an in-memory view tree with ids, layout
// parameters and measuring), the layout inflater (building the tree a layout resource describes),
// texture views and surfaces, theme wrappers and the window manager's display.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateVisible = 4,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context baseContext, int themeResId)
            : base(baseContext) => ThemeResId = themeResId;

        /// <summary>
        /// The theme argument is ignored here, while Android's wrapper applies it.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, Content.Res.Resources.Theme theme)
            : base(baseContext)
        {
        }

        protected ContextThemeWrapper(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid) => ThemeResId = resid;
    }

    public sealed class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class View : Java.Lang.Object
    {
        private ColorDrawable _background = new ColorDrawable(Color.Transparent);

        public View(Context context) => Context = context;

        /// <summary>
        /// Attributes and styles are ignored here, while Android applies them.
        /// </summary>
        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler Click;

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public Drawable Background => _background;
        public ColorStateList BackgroundTintList { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        public ViewGroup Parent { get; internal set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Width and Height equal the measured size here; on Android they come from layout and stay
        /// zero until layout runs.
        /// </summary>
        public int Width => MeasuredWidth;
        public int Height => MeasuredHeight;

        public void SetBackgroundColor(Color color) => _background = new ColorDrawable(color);

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>Measures the view again against the device's screen, as a layout pass does.</summary>
        public void RequestLayout()
        {
            var metrics = (Context?.Resources ?? new Resources()).DisplayMetrics;
            Measure(SpecFor(LayoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent, metrics.WidthPixels),
                SpecFor(LayoutParameters?.Height ?? ViewGroup.LayoutParams.MatchParent, metrics.HeightPixels));
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        private static int SpecFor(int size, int available) => size >= 0
            ? MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly)
            : MeasureSpec.MakeMeasureSpec(available, size == ViewGroup.LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);

        public static class MeasureSpec
        {
            private const int ModeShift = 30;
            private const int SizeMask = (1 << ModeShift) - 1;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & SizeMask) | (int)mode;

            public static int GetSize(int measureSpec) => measureSpec & SizeMask;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ~SizeMask);
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = 2 << 30,
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            // A child that already has a parent is moved here; Android throws instead and wants
            // removeView called first.
            child.Parent?.RemoveView(child);
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int id) =>
            base.FindViewTraversal(id) ?? _children.Select(child => child.FindViewTraversal(id)).FirstOrDefault(found => found != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
                : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>Builds the view tree a layout resource describes.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            if (!_Microsoft.Android.Resource.Designer.Resource.Layouts.TryGetValue(resource, out var layout))
            {
                throw new InflateException($"Layout resource 0x{resource:x8} not found.");
            }
            var view = Create(layout);
            // With attachToRoot false the root is not used at all here; Android still takes layout
            // parameters from it.
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Create(LayoutNode node)
        {
            var type = ResolveViewType(node.ClassName);
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException($"{type.FullName} has no (Context, IAttributeSet) constructor.");
            var view = (View)constructor.Invoke(new object[] { Context, null });
            view.Id = node.Id;
            view.LayoutParameters = new ViewGroup.LayoutParams(node.Width, node.Height);
            if (view is Widget.TextView text && node.Text != null)
            {
                text.Text = node.Text;
            }
            foreach (var child in node.Children)
            {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }

        /// <summary>Short names are Android's widgets; full names are searched in the loaded assemblies.</summary>
        private static Type ResolveViewType(string className)
        {
            var own = typeof(View).Assembly;
            var type = own.GetType("Android.Widget." + className) ?? own.GetType("Android.Views." + className) ?? own.GetType(className);
            if (type != null)
            {
                return type;
            }
            var simpleName = className.Substring(className.LastIndexOf('.') + 1);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                type = types.FirstOrDefault(t => t.FullName == className) ?? types.FirstOrDefault(t => t.Name == simpleName && typeof(View).IsAssignableFrom(t));
                if (type != null)
                {
                    return type;
                }
            }
            throw new InflateException($"Class {className} not found.");
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message)
            : base(message)
        {
        }
    }

    /// <summary>One view of a layout resource: its class, id, size and children.</summary>
    public sealed class LayoutNode
    {
        public LayoutNode(string className, int id = 0, int width = ViewGroup.LayoutParams.MatchParent, int height = ViewGroup.LayoutParams.MatchParent, string text = null, params LayoutNode[] children)
        {
            ClassName = className;
            Id = id;
            Width = width;
            Height = height;
            Text = text;
            Children = children;
        }

        public string ClassName { get; }
        public int Id { get; }
        public int Width { get; }
        public int Height { get; }
        public string Text { get; }
        public IReadOnlyList<LayoutNode> Children { get; }
    }

    /// <summary>
    /// A view showing a stream of images. On this device its surface exists as soon as the view
    /// does, so it is always available.
    /// </summary>
    public class TextureView : View
    {
        public TextureView(Context context)
            : base(context)
        {
        }

        public TextureView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public TextureView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        public bool IsAvailable => SurfaceTexture != null;

        public SurfaceTexture SurfaceTexture { get; } = new SurfaceTexture(0);

        /// <summary>
        /// Nothing in this class invokes the listener; Android calls OnSurfaceTextureAvailable once
        /// the surface is ready.
        /// </summary>
        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public Matrix Transform { get; private set; } = new Matrix();

        public void SetTransform(Matrix transform) => Transform = new Matrix(transform);

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    /// <summary>A target that image producers (camera, recorder) draw into.</summary>
    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture) => SurfaceTexture = surfaceTexture;

        internal Surface()
        {
        }

        public SurfaceTexture SurfaceTexture { get; }

        public bool IsValid => !IsDisposed;
    }
}
