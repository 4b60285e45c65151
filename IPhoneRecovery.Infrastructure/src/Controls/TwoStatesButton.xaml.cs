/*
 * A two-state switch control that flips state each time the left mouse button is released over it.
 * It sets its own DataContext so its XAML can bind to LeftValue, RightValue, IsLeftValue and the
 * other properties. Each flip plays the MoveRight or MoveLeft storyboard from the control's
 * resources. RefreshWidth runs when either border loads: it sizes the control to the wider border
 * and replays the storyboard for the current state. On initialization the control registers itself
 * with the skin manager taken from the service locator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Infrastructure.Controls
{
    /// <summary>
    /// 可在ON/OFF状态之间切换的按钮
    /// </summary>
    public partial class TwoStatesButton : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LeftValueProperty =
            DependencyProperty.Register("LeftValue", typeof(string),
            typeof(TwoStatesButton), new UIPropertyMetadata("ON"));

        /// <summary>
        /// At left side State value[ON,true,1, etc]
        /// </summary>
        public string LeftValue
        {
            get
            {
                return (string)GetValue(LeftValueProperty);
            }
            set
            {
                SetValue(LeftValueProperty, value);
            }
        }

        public static readonly DependencyProperty RightValueProperty =
            DependencyProperty.Register("RightValue", typeof(string),
            typeof(TwoStatesButton), new UIPropertyMetadata("OFF"));

        /// <summary>
        /// At right side State value[OFF, false, 0, etc]
        /// </summary>
        public string RightValue
        {
            get
            {
                return (string)GetValue(RightValueProperty);
            }
            set
            {
                SetValue(RightValueProperty, value);
            }
        }

        /// <summary>
        /// This private dependency property and the next one each default to one star (1*), and
        /// this class never assigns either of them.
        /// </summary>
        private static readonly DependencyProperty FirstColumnWidthProperty =
            DependencyProperty.Register("FirstColumnWidth", typeof(GridLength),
            typeof(TwoStatesButton), new UIPropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        private GridLength FirstColumnWidth
        {
            get { return (GridLength)GetValue(FirstColumnWidthProperty); }
            set { SetValue(FirstColumnWidthProperty, value); }
        }

        private static readonly DependencyProperty LastColumnWidthProperty =
            DependencyProperty.Register("LastColumnWidth", typeof(GridLength),
            typeof(TwoStatesButton), new UIPropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        private GridLength LastColumnWidth
        {
            get { return (GridLength)GetValue(LastColumnWidthProperty); }
            set { SetValue(LastColumnWidthProperty, value); }
        }

        public TwoStatesButton()
        {
            InitializeComponent();
            // Makes the control's XAML bind to its own properties rather than to an inherited data
            // context.
            DataContext = this;

            MouseLeftButtonUp += (sender, e) =>
            {
                // The flag flips before the storyboard is chosen. Becoming true plays MoveRight
                // and becoming false plays MoveLeft, the same mapping RefreshWidth uses.
                IsLeftValue = !IsLeftValue;
                if (IsLeftValue)
                    BeginStoryboard((Storyboard)Resources["MoveRight"]);
                else
                    BeginStoryboard((Storyboard)Resources["MoveLeft"]);
            };

            // Both borders call RefreshWidth when they load, so it runs once per border and the
            // later call uses both current widths.
            borderLeft.Loaded += (sender, e) =>
            {
                RefreshWidth();
            };

            borderRight.Loaded += (sender, e) =>
            {
                RefreshWidth();
            };
        }

        bool _isLeftValue = true;
        public bool IsLeftValue
        {
            get { return _isLeftValue; }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value again is
                // silent.
                if (value != _isLeftValue)
                {
                    _isLeftValue = value;
                    NotifyPropertyChanged("IsLeftValue");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void RefreshWidth()
        {
            if (!double.IsNaN(borderLeft.ActualWidth) && !double.IsNaN(borderRight.ActualWidth))
            {
                // Sizes the control to the wider border plus 28, so borders of 30 and 44 give a
                // width of 72.
                Width = Math.Max(borderLeft.ActualWidth, borderRight.ActualWidth) + 28;
                // Replays the storyboard for the current state after resizing.
                BeginStoryboard((Storyboard)Resources[IsLeftValue ? "MoveRight" : "MoveLeft"]);
            }
        }

        private void TwoStatesButton_OnInitialized(object sender, EventArgs e)
        {
            // Resolved from ServiceLocator.Current, so a locator with IChangeSkinManager
            // registered must be set before this control initializes.
            IChangeSkinManager manager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            manager.AddModuleButtonResource(TwoStatesButtonUserControl);
        }
    }
}
