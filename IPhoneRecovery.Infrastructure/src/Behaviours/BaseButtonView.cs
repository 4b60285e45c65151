/*
 * Builds a WPF Button whose content is a label holding a grid with a 40x40 image over a text
 * caption. The image source and caption brush are switched among four looks: off, hover, on and
 * disabled. InitializeButtonImageComponent must run first, because it stores the bitmaps, creates
 * the brushes and image and text block, wires the mouse handlers and returns the button.
 * ButtonSelected links the other methods: the hover handlers act only while it is false, and
 * EnableButton reads it to choose between the on and off looks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite.Events;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.Infrastructure.Behaviours
{
    public class BaseButtonView : IBaseButton
    {
        /// <summary>
        /// Shared by every state method: only its Source changes, so the button keeps one visual
        /// tree.
        /// </summary>
        private Image _buttonImage;
        private BitmapImage _bitmapImageButtonOn;
        private BitmapImage _bitmapImageButtonOff;
        private BitmapImage _bitmapImageButtonHover;
        private BitmapImage _bitmapImageButtonDisabled;
        /// <summary>
        /// Caption brushes for each state, created in InitializeButtonImageComponent. On and hover
        /// use the same color string.
        /// </summary>
        private SolidColorBrush _colorButtonOn;
        private SolidColorBrush _colorButtonOff;
        private SolidColorBrush _colorButtonHover;
        private SolidColorBrush _colorButtonDisabled;
        private Label _buttonLabel;
        private TextBlock _textBlock;
        private string _buttonLabelText;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Set only by SelectButton and DeSelectButton. DisableButton leaves it unchanged, so
        /// EnableButton can restore the look the button had before it was disabled.
        /// </summary>
        public bool ButtonSelected { get; set; }

        public BaseButtonView()
        {
            ButtonSelected = false;
        }

        /// <summary>
        /// Builds the button: Button, then Label, then Grid, which holds the image and the caption
        /// TextBlock. The button starts in the off look with a white caption.
        /// </summary>
        public Button InitializeButtonImageComponent(string buttonLabelText,
                                                     BitmapImage bitmapImageButtonOn,
                                                     BitmapImage bitmapImageButtonOff,
                                                     BitmapImage bitmapImageButtonHover,
                                                     BitmapImage bitmapImageButtonDisabled,
                                                     Style buttonStyle)
        {
            _buttonLabelText = buttonLabelText;
            _bitmapImageButtonOff = bitmapImageButtonOff;
            _bitmapImageButtonOn = bitmapImageButtonOn;
            _bitmapImageButtonHover = bitmapImageButtonHover;
            _bitmapImageButtonDisabled = bitmapImageButtonDisabled;

            _colorButtonOn = (SolidColorBrush)new BrushConverter().ConvertFrom("#2ba0e1");
            _colorButtonOff = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");
            _colorButtonHover = (SolidColorBrush)new BrushConverter().ConvertFrom("#2ba0e1");
            _colorButtonDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#93a2b5");

            var button = new Button()
            {
                Name = "BtnName",
                Style = buttonStyle,
            };
            
            // Tooltips set on this button still show while IsEnabled is false.
            ToolTipService.SetShowOnDisabled(button, true);

            // IsHitTestVisible is false, so the mouse events go to the button rather than to the
            // image.
            _buttonImage = new Image()
            {
                Name = "ImageInfo",
                Stretch = Stretch.Fill,
                Width = 40.0,
                Height = 40.0,
                IsHitTestVisible = false,
                Visibility = Visibility.Visible
            };

            _buttonImage.Source = _bitmapImageButtonOff;
            RenderOptions.SetBitmapScalingMode(_buttonImage, BitmapScalingMode.HighQuality);
            RenderOptions.SetEdgeMode(_buttonImage, EdgeMode.Aliased);

            // Handlers that swap to the hover look and back.
            button.MouseEnter += new MouseEventHandler(ButtonMouseOver);
            button.MouseLeave += new MouseEventHandler(ButtonMouseLeave);

            var contentGrid = new Grid();
            contentGrid.Children.Add(_buttonImage);

            // The 80-unit top margin pushes the caption below the 40-unit image in the shared grid
            // cell.
            _textBlock = new TextBlock
            {
                FontSize = 12.0,
                Foreground = _colorButtonOff,
                Text = _buttonLabelText,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0.0, 80.0, 0.0, 0.0),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            contentGrid.Children.Add(_textBlock);

            // NaN width and height make the label size itself to the grid.
            _buttonLabel = new Label()
            {
                Visibility = Visibility.Visible,
                Name = "ButtonLabel",
                IsHitTestVisible = false,
                FontSize = 12.0,
                FontFamily = new FontFamily("LucidaGrande"),
                FontStyle = FontStyles.Normal,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(3.0),
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = _colorButtonOff,
                Content = contentGrid,
                Padding = new Thickness(0.0),
                Width = double.NaN,
                Height = double.NaN,
            };
            button.Content = _buttonLabel;
            return button;
        }

        private void ButtonMouseLeave(object sender, MouseEventArgs e)
        {
            // A selected button keeps its on look when the pointer leaves.
            if (!ButtonSelected)
            {
                _buttonImage.Source = _bitmapImageButtonOff;
                _textBlock.Foreground = _colorButtonOff;
            }
        }

        private void ButtonMouseOver(object sender, MouseEventArgs e)
        {
            // Hovering over a selected button does not replace its on look.
            if (!ButtonSelected)
            {
                _buttonImage.Source = _bitmapImageButtonHover;
                _textBlock.Foreground = _colorButtonHover;
            }
        }

        public void SelectButton()
        {
            ButtonSelected = true;
            _buttonImage.Source = _bitmapImageButtonOn;
            _textBlock.Foreground = _colorButtonOn;
        }

        public void DeSelectButton()
        {
            ButtonSelected = false;
            _buttonImage.Source = _bitmapImageButtonOff;
            _textBlock.Foreground = _colorButtonOff;
        }

        /// <summary>
        /// Changes only the look. ButtonSelected and the button's IsEnabled are left as they are.
        /// </summary>
        public void DisableButton()
        {
            _buttonImage.Source = _bitmapImageButtonDisabled;
            _textBlock.Foreground = _colorButtonDisabled;
        }

        public void EnableButton()
        {
            // Returns to on or off according to the selection flag, never to hover.
            if (ButtonSelected)
            {
                _buttonImage.Source = _bitmapImageButtonOn;
                _textBlock.Foreground = _colorButtonOn;
            }
            else
            {
                _buttonImage.Source = _bitmapImageButtonOff;
                _textBlock.Foreground = _colorButtonOff;
            }
        }
    }
}
