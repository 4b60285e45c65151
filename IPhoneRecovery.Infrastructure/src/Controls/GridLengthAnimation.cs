/*
 * Animates a GridLength property, such as a Grid row height or column width, by moving linearly
 * from From to To as the clock advances. WPF calls GetCurrentValue on each tick. The result is
 * always star-sized, whatever units From and To carry.
 */
namespace IPhoneRecovery.Infrastructure.Controls {
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    internal class GridLengthAnimation : AnimationTimeline {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From",
          typeof(GridLength), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To",
          typeof(GridLength), typeof(GridLengthAnimation));

        public override Type TargetPropertyType {
            get {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// Freezable cloning needs a fresh instance of the concrete type, onto which WPF then
        /// copies the From and To values.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return new GridLengthAnimation();
        }

        public GridLength From {
            get {
                return ((GridLength)GetValue(GridLengthAnimation.FromProperty));
            }
            set {
                SetValue(GridLengthAnimation.FromProperty, value);
            }
        }

        public GridLength To {
            get {
                return ((GridLength)GetValue(GridLengthAnimation.ToProperty));
            }
            set {
                SetValue(GridLengthAnimation.ToProperty, value);
            }
        }

        /// <summary>
        /// Only the numeric parts of From and To are used; defaultOriginValue and
        /// defaultDestinationValue are ignored. Both branches trace the same straight line from
        /// From to To. With From 1 and To 3 at progress 0.25 the result is 0.25 * 2 + 1 = 1.5*.
        /// With From 3 and To 1 it is (1 - 0.25) * 2 + 1 = 2.5*.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue,
            AnimationClock animationClock) {
            double fromVal = ((GridLength)GetValue(GridLengthAnimation.FromProperty)).Value;
            double toVal = ((GridLength)GetValue(GridLengthAnimation.ToProperty)).Value;

            if (fromVal > toVal)
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal, GridUnitType.Star);
            else
                return new GridLength(animationClock.CurrentProgress.Value * (toVal - fromVal) + fromVal, GridUnitType.Star);
        }
    }
}
