/*
 * Draws a circular progress indicator with SkiaSharp: a full background ring with an arc on top
 * whose sweep follows a percentage and whose start angle can rotate. SetPercentage and
 * StartSpinning run background loops that step shared fields every 50 ms (1000 / 20 frames), and
 * the paint handler reads those fields when it draws. Colours and stroke width are fixed into
 * cached paints on the first paint, so the colour setters must run before then. Reset stops both
 * loops and empties the arc, and Dispose releases the cached paints.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

public partial class ProgressArc : IDisposable
{
    /// <summary>
    /// Raised from the background animation task once an animated SetPercentage ends above 99.9.
    /// </summary>
    public EventHandler OnPercentageCompleted { get; set; }
    private readonly int _frameRate = 20;

    //Arc setup animations
    private float _strokeWidth = -1;
    /// <summary>
    /// A value of -1 marks stroke width and padding as not yet computed, and the paint handler
    /// fills both in on its first run.
    /// </summary>
    private float _padding = -1;
    /// <summary>
    /// Start angle in degrees. Skia measures 0 at three o'clock and goes clockwise, so -90 puts the
    /// arc's start at the top.
    /// </summary>
    private float _currentAngle = -90;
    private bool _isSpinning;
    private bool _isRunningAnimation;
    private float _currentPercentageProgress;
    /// <summary>
    /// Stroke width as a fraction of the canvas width.
    /// </summary>
    private const float SizeRatio = 0.087f;


    private SKColor _arcBackgroundColor = SKColors.LightGray;

    private SKColor _arcColor = SKColors.Teal;
    private SKPaint _outlinePaint;
    private SKPaint _arcPaint;


    public ProgressArc()
    {
        InitializeComponent();
    }

    public void SetArcBackgroundColor(Color color)
    {
        // MAUI colour channels run from 0 to 1 and are scaled to bytes. For example, 0.5 becomes
        // 127 because the cast truncates 127.5. The colour only takes effect if set before the
        // first paint creates the cached paint.
        _arcBackgroundColor = new SKColor((byte)(color.Red * 255),
                                          (byte)(color.Green * 255),
                                          (byte)(color.Blue * 255),
                                          (byte)(color.Alpha * 255));
    }

    public void SetArcColor(Color color)
    {
        _arcColor = new SKColor((byte)(color.Red * 255),
                                (byte)(color.Green * 255),
                                (byte)(color.Blue * 255),
                                (byte)(color.Alpha * 255));
    }

    public void StartSpinning(int animationTime)
    {
        if (_isSpinning)
        {
            // It is already spinning.
            return;
        }

        Task.Run(async () =>
        {
            _isSpinning = true;
            var timeStep = 1000 / _frameRate;
            // Degrees added per 50 ms tick. For example, an animationTime of 3600 gives 10 degrees
            // per tick, which is a full turn in 36 ticks.
            var angleCounterStep = (float)animationTime / 360;
            while (_isSpinning)
            {
                await Task.Delay((int)timeStep).ConfigureAwait(true);
                // GetValidAngle sends the angle back to 0 once it passes 360.
                _currentAngle = GetValidAngle(_currentAngle + angleCounterStep);
            }
        });
    }

    public void StopSpinning() => _isSpinning = false;
    public void Reset()
    {
        StopSpinning();
        _currentPercentageProgress = 0;
        _isRunningAnimation = false;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error resets the arc.")]
    public void SetPercentage(float percentage, TimeSpan? animationTime)
    {
        try
        {
            if (IsValidPercentage(percentage))
            {
                if (animationTime.HasValue && !_isRunningAnimation)
                {
                    Task.Run(async () =>
                    {
                        _isRunningAnimation = true;

                        var timeStep = 1000 / _frameRate;
                        // For example, one second gives 20 steps, so moving from 0 to 50 adds 2.5
                        // per step.
                        var totalAnimationSteps = (int)animationTime.Value.TotalMilliseconds / timeStep;

                        var percentageCounterStep = (percentage - _currentPercentageProgress) / totalAnimationSteps;

                        // The flag is checked on each step, so Reset or a direct SetPercentage can
                        // end this loop early.
                        for (var counter = 0; counter < totalAnimationSteps && _isRunningAnimation; counter++)
                        {
                            await Task.Delay(timeStep).ConfigureAwait(true);
                            _currentPercentageProgress = Math.Min(_currentPercentageProgress + percentageCounterStep, 100f);
                        }

                        // Floating point precision needs special handling. In this case, all values bigger than 99.9
                        // will be stopped animation and displayed 100%
                        if (_currentPercentageProgress > 99.9)
                        {
                            StopSpinning();
                            OnPercentageCompleted?.Invoke(this, EventArgs.Empty);
                        }
                        _isRunningAnimation = false;
                    });
                }
                else
                {
                    //Force stop for running animation
                    //and set new percentage value
                    _isRunningAnimation = false;
                    // This branch is also reached while an animation is running, so the new value
                    // replaces the animation immediately.
                    _currentPercentageProgress = percentage;
                }

            }
            else
            {
                // Zero, negative or above-100 values clear the arc instead of drawing it.
                Reset();
            }
        }
        catch
        {
            Reset();
        }
    }

    /// <summary>
    /// Keeps angles within (-360, 360], and anything outside restarts at 0.
    /// </summary>
    private static float GetValidAngle(float value) => (value > -360 && value <= 360) ? value : 0;

    /// <summary>
    /// For example, 25 percent maps to a 90 degree sweep.
    /// </summary>
    private static float PercentageToRadialDegress(float percentage) => IsValidPercentage(percentage) ? (360 * (percentage / 100)) : 0;

    private static bool IsValidPercentage(float value) => value > 0 && value <= 100;

    private void OnCanvasViewPaintSurface(object sender)
    {
        var info = default(SKImageInfo);
        SKSurface surface = null;
        var canvas = surface.Canvas;
        var (width, height) = (info.Width, info.Height);

        // Calculate strokeWidth depending on the screen width.
        if (_strokeWidth < 0)
        {
            // For example, a 400 pixel wide canvas gives a stroke of 34.8 and padding of 52.2. The
            // padding keeps the thick stroke inside the canvas edges.
            var strokeWidth = width * SizeRatio;
            _strokeWidth = strokeWidth < 1 ? 1 : strokeWidth;
            _padding = _strokeWidth * 1.5f;
        }

        _outlinePaint ??= new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = _strokeWidth, Color = _arcBackgroundColor, MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 0.5f) };

        _arcPaint ??= new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = _strokeWidth, Color = _arcColor, MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 0.5f) };

        canvas.Clear();
        var rect = new SKRect(_padding, _padding, width - _padding, height - _padding);
        var startAngle = _currentAngle;
        var sweepAngle = PercentageToRadialDegress(_currentPercentageProgress);

        // The full oval is the background track, and the arc is drawn over it.
        canvas.DrawOval(rect, _outlinePaint);

        using (var p = new SKPath())
        {
            p.AddArc(rect, startAngle, sweepAngle);
            canvas.DrawPath(p, _arcPaint);
        }

    }

    public void Dispose()
    {
        Dispose(true /*isDisposing*/ );
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the cached paints need releasing, and nothing is done when this is called with false.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            // Dispose managed state (managed objects)
            _outlinePaint?.Dispose();
            _arcPaint?.Dispose();
        }
    }
}
