/*
 * Extends TextureView so that, once SetAspectRatio sets a width:height ratio, OnMeasure shrinks
 * one side of the offered space to keep that ratio. Until then, or when either side is zero, the
 * view takes the full offered size.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Views;
using Android.Content;
using Android.Util;

namespace Nfield.Capi.Client.UI.VideoCapture;

public class AutoFitTextureView : TextureView
{
    private int ratioWidth;
    private int ratioHeight;

    public AutoFitTextureView(Context context)
        : this(context, null) { }

    public AutoFitTextureView(Context context, IAttributeSet attributeSet)
        : this(context, attributeSet, 0) { }

    public AutoFitTextureView(Context context, IAttributeSet attributeSet, int definedStyle) 
        : base(context, attributeSet, definedStyle) { }

    [SuppressMessage(
        "Globalization", 
        "CA1303:Do not pass literals as localized parameters", 
        Justification = "The string is not exposed to the end user or an external developer using the code library.")]
    public void SetAspectRatio(int width, int height)
    {
        // Zero is accepted and turns ratio fitting off again; only negative sides are refused.
        if (width < 0 || height < 0)
            throw new ArithmeticException("Size cannot be negative.");

        ratioWidth = width;
        ratioHeight = height;
        RequestLayout();
    }

    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
        base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        int width = MeasureSpec.GetSize(widthMeasureSpec);
        int height = MeasureSpec.GetSize(heightMeasureSpec);

        if (ratioWidth == 0 || ratioHeight == 0)
            SetMeasuredDimension(width, height);
        else
        {
            // Integer math: with ratio 4:3 and 1000x1000 offered, 1000 < 1000*4/3 = 1333, so the
            // view measures 1000x750; otherwise the height is kept and the width is cut.
            if (width < height * ratioWidth / ratioHeight)
                SetMeasuredDimension(width, width * ratioHeight / ratioWidth);
            else SetMeasuredDimension(height * ratioWidth / ratioHeight, height);
        }
    }
}
