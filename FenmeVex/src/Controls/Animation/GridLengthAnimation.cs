/*
 * Animation timeline that produces pixel GridLength values, such as grid column widths, by
 * interpolating linearly between the numeric values of From and To according to the clock's
 * progress. The default origin and destination that WPF passes in are ignored. The units of From
 * and To are also dropped, and every result is in pixels.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace FenmeVex.Controls.Animation
{
    /// <summary>
	/// Animates a GridLength value in pixels between From and To
	/// </summary>
    public class GridLengthAnimation : AnimationTimeline
	{
		public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));

		public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

		public override System.Type TargetPropertyType
		{
            get { return typeof(GridLength); }
		}

		/// <summary>
		/// Freezable cloning and freezing need a fresh instance of this exact type.
		/// </summary>
		protected override Freezable  CreateInstanceCore()
		{
            return new GridLengthAnimation();
		}

		public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
		{
            // Only the numeric Value is read, so a star or pixel GridLength of 2 both count as 2.
            double fromValue = ((GridLength)GetValue(FromProperty)).Value;
            double toValue = ((GridLength)GetValue(ToProperty)).Value;

            // Both branches work out From + progress × (To − From). For example, From 200, To 50
            // and progress 0.25 give 0.75 × 150 + 50 = 162.5, and From 0, To 100 and progress 0.4
            // give 40.
            if (fromValue > toValue)
            {
                return
                    new GridLength((1 - animationClock.CurrentProgress.Value) * (fromValue - toValue) + toValue,
                                   GridUnitType.Pixel);
            }
            return
                new GridLength((animationClock.CurrentProgress.Value) * (toValue - fromValue) + fromValue,
                               GridUnitType.Pixel);
		}

		public GridLength From
		{
            get
            {
                return (GridLength)GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
		}

		public GridLength To
		{
            get
            {
                return (GridLength)GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
		}
    }
}
