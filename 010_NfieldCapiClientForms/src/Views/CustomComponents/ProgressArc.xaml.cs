/*
 * A circular progress indicator drawn with SkiaSharp: a full background ring plus a coloured arc
 * whose sweep shows a 0–100 percentage and whose start angle can rotate. Public methods only
 * change shared fields and request a redraw; OnCanvasViewPaintSurface reads those fields to draw.
 * Spinning and animated progress run as background loops that tick every 50 ms, changing the angle
 * or percentage and asking the main thread to invalidate the canvas. The loops run only while
 * _isSpinning or _isRunningAnimation is true, so clearing those flags (StopSpinning, Reset,
 * Dispose) ends them on their next tick.
 */
using System;
using System.Threading.Tasks;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressArc : ContentView, IDisposable
    {
        #region Fields

        /// <summary>
        /// Raised once an animated SetPercentage run ends above 99.9%. It is invoked from the
        /// background task, not marshalled to the main thread.
        /// </summary>
        public EventHandler OnPercentageCompleted { get; set; }

        #endregion

        #region Private fields

        /// <summary>
        /// Ticks per second for both loops, giving a step of 1000 / 20 = 50 ms.
        /// </summary>
        private readonly int _frameRate = 20;
        private SKPaint _outlinePaint;
        private SKPaint _arcPaint;
        /// <summary>
        /// -1 means not computed yet; the first paint derives stroke width and padding from the
        /// canvas width.
        /// </summary>
        private float _strokeWidth = -1;
        private float _padding = -1;
        /// <summary>
        /// Start of the arc in SkiaSharp degrees, where 0 is three o'clock and angles grow
        /// clockwise, so -90 starts at twelve o'clock.
        /// </summary>
        private float _currentAngle = -90;
        private float _currentPercentageProgress;
        private SKColor _arcBackgroundColor = SKColors.LightGray;
        private SKColor _arcColor = SKColors.Teal;
        private bool _isSpinning;
        private bool _isRunningAnimation;

        private const float SizeRatio = 0.087f;

        #endregion

        #region Lifecycle

        public ProgressArc()
        {
            InitializeComponent();
        }

        #endregion

        #region Public methods

        public void SetArcBackgroundColor(Color xamarinColor)
        {
            _arcBackgroundColor = xamarinColor.ToSKColor();
        }

        public void SetArcColor(Color xamarinColor)
        {
            _arcColor = xamarinColor.ToSKColor();
        }

        /// <summary>
        /// Each 50 ms tick adds animationTime / 360 degrees, e.g. 1800 gives 5° per tick. Past 360
        /// the angle falls back to 0 through GetValidAngle.
        /// </summary>
        public void StartSpinning(int animationTime)
        {
            if (!_isSpinning)
            {
                Task.Run(async () =>
                {
                    _isSpinning = true;
                    var timeStep = 1000 / _frameRate;
                    var angleCounterStep = animationTime / 360f;

                    while (_isSpinning)
                    {
                        await Task.Delay(timeStep).ConfigureAwait(true);
                        _currentAngle = GetValidAngle(_currentAngle + angleCounterStep);
                        Device.BeginInvokeOnMainThread(() => canvasView?.InvalidateSurface());
                    }
                });
            }
        }

        public void StopSpinning()
        {
            _isSpinning = false;
        }

        public void Reset()
        {
            StopSpinning();
            _currentPercentageProgress = 0;
            _isRunningAnimation = false;

            Device.BeginInvokeOnMainThread(() => canvasView.InvalidateSurface());
        }

        /// <summary>
        /// A percentage outside (0, 100] resets the arc. With an animation time and no animation
        /// running, the arc moves toward the target in steps. Otherwise any running animation is
        /// told to stop and the value is set at once.
        /// </summary>
        public void SetPercentage(float percentage, TimeSpan? animationTime)
        {
            try
            {
                if (IsValidPercentage(percentage))
                {
                    if (animationTime != null && !_isRunningAnimation)
                    {
                        Task.Run(async () =>
                        {
                            _isRunningAnimation = true;
                            var timeStep = 1000 / _frameRate;
                            // Tick count from the duration, e.g. 1000 ms / 50 = 20 ticks; going
                            // from 0 to 80 then adds 4 per tick.
                            var numberOfRefreshes = (int)animationTime.GetValueOrDefault().TotalMilliseconds / timeStep;
                            var incrementalStep = (percentage - _currentPercentageProgress) / numberOfRefreshes;
                            // Clearing _isRunningAnimation, from Reset or a direct SetPercentage,
                            // ends the loop early.
                            for (var counter = 0; counter < numberOfRefreshes && _isRunningAnimation; counter++)
                            {
                                await Task.Delay(timeStep).ConfigureAwait(true);
                                // Capped at 100 so rounding of the step never pushes the sweep
                                // past a full circle.
                                _currentPercentageProgress = Math.Min(_currentPercentageProgress + incrementalStep, 100f);
                                Device.BeginInvokeOnMainThread(() => canvasView?.InvalidateSurface());
                            }

                            // Compared with a tolerance because summing float steps may land just
                            // under 100.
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
                        _isRunningAnimation = false;
                        _currentPercentageProgress = percentage;
                    }
                }
                else
                {
                    Reset();
                }

                Device.BeginInvokeOnMainThread(() => canvasView.InvalidateSurface());
            }
            catch
            {
                Reset();
            }
        }

        #endregion

        #region Private methods

        private static float GetValidAngle(float value)
        {
            // Angles in (-360, 360] are kept; anything else becomes 0.
            return value > -360 && value <= 360 ? value : 0;
        }

        private static float PercentageToRadialDegress(float percentage)
        {
            return IsValidPercentage(percentage) ? 360 * (percentage / 100f) : 0;
        }

        private static bool IsValidPercentage(float value)
        {
            return value > 0 && value <= 100;
        }

        #endregion

        #region Events

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var imageInfo = args.Info;
            var canvas = args.Surface.Canvas;

            // Runs on the first paint only. A 200 px wide canvas gives stroke 17.4 and padding
            // 26.1, which keeps the thick stroke inside the bounds.
            if (_strokeWidth < 0)
            {
                var strokeWidth = imageInfo.Width * SizeRatio;
                _strokeWidth = strokeWidth < 1 ? 1 : strokeWidth;
                _padding = _strokeWidth * 1.5f;
            }

            // The paints take the colours current at the first paint, so SetArcColor and
            // SetArcBackgroundColor must be called before then to have effect.
            if (_outlinePaint == null)
            {
                _outlinePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = _strokeWidth,
                    Color = _arcBackgroundColor,
                    MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 0.5f)
                };
            }

            if (_arcPaint == null)
            {
                _arcPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = _strokeWidth,
                    Color = _arcColor,
                    MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 0.5f),
                };
            }

            canvas.Clear();

            var rect = new SKRect(_padding, _padding, imageInfo.Width - _padding, imageInfo.Height - _padding);
            var startAngle = _currentAngle;
            // 25% gives a 90° sweep; 0 or invalid values give no arc.
            var sweepAngle = PercentageToRadialDegress(_currentPercentageProgress);
            canvas.DrawOval(rect, _outlinePaint);
            using (var path = new SKPath())
            {
                path.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(path, _arcPaint);
            }
        }

        #endregion

        #region Free resources

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _outlinePaint?.Dispose();
                _arcPaint?.Dispose();
                StopSpinning();
                _isRunningAnimation = false;
                // Clearing the view turns the background loops' null-conditional invalidations
                // into no-ops.
                canvasView = null;
            }
        }

        #endregion
    }
}
