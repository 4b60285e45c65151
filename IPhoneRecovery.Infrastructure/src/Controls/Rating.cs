/*
 * The constructor builds a centred horizontal row of star buttons. Each button's click handler
 * captures its own 1-based number. Rate redraws the whole row from that number.
 */
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.Infrastructure.Controls
{
    /// <summary>
    /// Five star buttons; Value is the number of the star clicked last, 0 until one is clicked.
    /// </summary>
    public class Rating : UserControl
    {
        private const int StarCount = 5;
        private readonly StackPanel starsPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };

        public int Value { get; private set; }

        public Rating()
        {
            for (int i = 1; i <= StarCount; i++)
            {
                // Copied on each pass so each handler captures its own number; the for-loop
                // variable is shared across passes.
                int starValue = i;
                var star = new Button { Content = "\u2606", FontSize = 24, Background = null, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand };
                star.Click += (sender, e) => Rate(starValue);
                starsPanel.Children.Add(star);
            }
            Content = starsPanel;
        }

        private void Rate(int value)
        {
            Value = value;
            // Example: Rate(3) fills the stars at indexes 0 to 2 and empties those at 3 and 4.
            for (int i = 0; i < StarCount; i++)
                ((Button)starsPanel.Children[i]).Content = i < value ? "\u2605" : "\u2606";
        }
    }
}
