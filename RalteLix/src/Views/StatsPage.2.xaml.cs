/*
 * Handles pinch-to-zoom on the statistics page by scaling `root` between 1 and 2 and relaying out
 * its bounds as the zoom changes. Started records the current scale, Running clamps and applies a
 * live scale and layout, and Completed animates a snap to 1 or 2. `_currentScale` and
 * `_currentScaleY` keep their values between gestures.
 */
using System;
using RalteLix.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StatsPage : ContentPage, IHasSnapshotArea
	{
        /// <summary>
        /// Multiplier on each pinch delta; at 1 the raw delta from `e.Scale` is used.
        /// </summary>
        private readonly double _defaultScale = 1;
        private double _currentScale = 1;
        private double _currentScaleY = 1;

        public StatsPage()
		{
			InitializeComponent();
		}

        private void PinchGestureRecognizer_OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                _currentScale = root.Scale;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Example: `_currentScale` 1 and `e.Scale` 1.4 give 1.4, which the next two lines
                // clamp to the range 1 to 2.
                var scale = _currentScale + (e.Scale - 1) * _defaultScale;
                scale = Math.Max(1, scale);
                scale = Math.Min(2, scale);
                root.Scale = scale;

                // The test holds only when `_currentScaleY` times `scale` exceeds 2.5. Then root's
                // height becomes H divided by that product and y becomes H/2.5 minus that height;
                // with H 800 and product 4, height is 200 and y is 120.
                if (Device.Info.ScaledScreenSize.Height / (_currentScaleY * scale) < Device.Info.ScaledScreenSize.Height / 2.5)
                {
                    root.LayoutTo(
                        new Rectangle(
                            0,
                            -((Device.Info.ScaledScreenSize.Height / (scale * _currentScaleY)) - (Device.Info.ScaledScreenSize.Height / 2.5)),
                            Device.Info.ScaledScreenSize.Width,
                            Device.Info.ScaledScreenSize.Height / (scale * _currentScaleY)));
                }
                else
                {
                    root.LayoutTo(
                        new Rectangle(
                            0,
                            0,
                            Device.Info.ScaledScreenSize.Width,
                            Device.Info.ScaledScreenSize.Height / 2.5));
                }
            }

            if (e.Status != GestureStatus.Completed) return;
            if (root.Scale > 1)
            {
                double fixedScale = 1;
                double fixedScaleY = 1;
                // A release below 1.15 snaps back to scale 1 and height H/2.5. Otherwise root
                // snaps to scale 2 with height H/4.4, so H 880 gives height 200 and y −680.
                if (root.Scale < 1.15)
                {
                    fixedScale = 1;
                    fixedScaleY = 1;
                    root.LayoutTo(
                        new Rectangle(0,
                            0,
                            Device.Info.ScaledScreenSize.Width,
                            Device.Info.ScaledScreenSize.Height / 2.5),
                        250,
                        Easing.SpringIn);
                }
                else
                {
                    fixedScale = 2;
                    fixedScaleY = 2.2;
                    root.LayoutTo(
                        new Rectangle(0,
                            -(Device.Info.ScaledScreenSize.Height - (Device.Info.ScaledScreenSize.Height / (fixedScale * fixedScaleY))),
                            Device.Info.ScaledScreenSize.Width,
                            Device.Info.ScaledScreenSize.Height / (fixedScale * fixedScaleY)),
                        250,
                        Easing.SpringIn);
                }

                root.ScaleTo(fixedScale, 250, Easing.SpringOut);
            }

            // Both fields take this gesture's delta, clamped to 1 to 2. This is the only place
            // `_currentScaleY` changes, and the Running layout in later gestures reads it.
            _currentScale += (e.Scale - 1) * _defaultScale;
            _currentScale = Math.Max(1, _currentScale);
            _currentScale = Math.Min(2, _currentScale);


            _currentScaleY += (e.Scale - 1) * _defaultScale;
            _currentScaleY = Math.Max(1, _currentScaleY);
            _currentScaleY = Math.Min(2, _currentScaleY);
        }
    }
}
