/*
 * MediaController subclass whose public constructors wrap the caller's context in a
 * ContextThemeWrapper with a null theme argument and pass the wrapper to the base, not the context
 * itself.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Nfield.Capi.Client.UI.VideoView;

public class CustomMediaController : MediaController
{
    /// <summary>
    /// Used by the Android binding runtime to wrap an existing Java instance.
    /// </summary>
    protected CustomMediaController(IntPtr javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer) {}

    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:Dispose objects before losing scope")]
    public CustomMediaController(Context context)
        : base(new Android.Views.ContextThemeWrapper(context, null)) {}
        
    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:Dispose objects before losing scope")]
    public CustomMediaController(Context context, Android.Util.IAttributeSet attributeSet)
        : base(
            new Android.Views.ContextThemeWrapper(context, null),
            attributeSet) {}
            
    [SuppressMessage(
        "Microsoft.Reliability",
        "CA2000:Dispose objects before losing scope")]
    public CustomMediaController(Context context, bool useFastForward)
        : base(
            new Android.Views.ContextThemeWrapper(context, null),
            useFastForward) {}
}
