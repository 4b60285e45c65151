/*
 * Draws a speech-bubble outline around arbitrary content. The control takes two Path parts and a
 * ContentPresenter from its template, and rebuilds both paths' geometry to fit the content
 * whenever the presenter is resized or LeaderPosition changes. Render sizes the outline from the
 * content's actual size plus a shadow border and the leader width. It draws the outer path at full
 * size with a shadow-widened leader and the inner path inset by SHADOW_SIZE, then sets the
 * presenter's margin so the content sits inside the body and clear of the leader. RenderPath
 * traces one closed clockwise figure with rounded corners, adding a triangular leader on the left
 * or right edge when asked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BubbleTest
{
    public class Bubble : ContentControl
    {
        /// <summary>
        /// Inset in pixels between the outer and inner paths. The same value, plus one, is added to
        /// each side of the content margin.
        /// </summary>
        private const int SHADOW_SIZE = 3;

        /// <summary>
        /// The template parts are cached here. Each stays null until OnApplyTemplate runs, and also
        /// if the template lacks that name or the element is of another type.
        /// </summary>
        private Path _OuterPath = null;
        private Path _InnerPath = null;
        private ContentPresenter _ContentContainer = null;

        public Bubble()
        {
            // Makes the control use the Bubble default style, whose template supplies the named
            // parts that OnApplyTemplate looks up.
            this.DefaultStyleKey = typeof(Bubble);
        }

        #region properties

        /// <summary>
        /// Used as both radii of every corner arc. At the default of 0, each arc starts and ends on
        /// the same corner point, so the corners come out square.
        /// </summary>
        public int CornerRadius 
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Horizontal depth of the leader triangle; it is also added to the total width in Render.
        /// The leader base is 2 * LeaderSize + 2 * shadowSize tall.
        /// </summary>
        public int LeaderSize
        {
            get { return (int)GetValue(LeaderSizeProperty); }
            set { SetValue(LeaderSizeProperty, value); }
        }

        /// <summary>
        /// Vertical offset from the path's top edge to the upper end of the leader base.
        /// </summary>
        public int LeaderTop
        {
            get { return (int)GetValue(LeaderTopProperty); }
            set { SetValue(LeaderTopProperty, value); }
        }

        public BubbleLeaderPosition LeaderPosition
        {
            get { return (BubbleLeaderPosition)GetValue(LeaderPositionProperty); }
            set { SetValue(LeaderPositionProperty, value); }
        }

        #endregion
        #region dependency properties

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius",
            typeof(int),
            typeof(Bubble),
            new PropertyMetadata(0));

        public static readonly DependencyProperty LeaderSizeProperty =
            DependencyProperty.Register("LeaderSize",
            typeof(int),
            typeof(Bubble),
            new PropertyMetadata(0));

        public static readonly DependencyProperty LeaderTopProperty =
            DependencyProperty.Register("LeaderTop",
            typeof(int),
            typeof(Bubble),
            new PropertyMetadata(0));

        /// <summary>
        /// Only this registration has a change callback. New CornerRadius, LeaderSize or LeaderTop
        /// values therefore appear at the next Render, which a content resize or a LeaderPosition
        /// change triggers.
        /// </summary>
        public static readonly DependencyProperty LeaderPositionProperty =
            DependencyProperty.Register("LeaderPosition",
            typeof(BubbleLeaderPosition),
            typeof(Bubble),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild with "as" yields null for a missing or mistyped part instead of
            // throwing. InnerPath is optional, while OuterPath and ContentContainer are both
            // needed for anything to draw.
            _OuterPath = GetTemplateChild("OuterPath") as Path;
            _InnerPath = GetTemplateChild("InnerPath") as Path;
            _ContentContainer = GetTemplateChild("ContentContainer") as ContentPresenter;

            if (_OuterPath != null && _ContentContainer != null)
            {
                // The presenter's size only settles after layout, so redrawing on SizeChanged
                // keeps the outline matched to the content.
                _ContentContainer.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Registered only on Bubble, so the sender is always a Bubble here. Render still returns
        /// early if the template has not been applied yet.
        /// </summary>
        private static void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as Bubble).Render();
        }

        protected void Render()
        {
            // Nothing can be drawn or positioned before the required template parts exist.
            if (_ContentContainer == null || _OuterPath == null)
            {
                return;
            }

            // The width adds the presenter's size, 2, twice SHADOW_SIZE and LeaderSize. For
            // example, content 100 by 40 with LeaderSize 10 gives a width of 118 and a height of
            // 48.
            double width = _ContentContainer.ActualWidth + 2 + 3 * 2 + LeaderSize;
            double height = _ContentContainer.ActualHeight + 2 + 3 * 2;

            // The outer path spans the full box and is passed SHADOW_SIZE, so its leader base
            // grows by 2 * 3 pixels.
            RenderPath(_OuterPath, 0, 0, width, height, SHADOW_SIZE);

            if (_InnerPath != null)
            {
                // The inner path is inset by SHADOW_SIZE on the left and top and passes a shadow
                // of 0. In the example above its box runs from (3,3) to (115,45).
                RenderPath(_InnerPath, SHADOW_SIZE, SHADOW_SIZE, width - SHADOW_SIZE, height - SHADOW_SIZE, 0);
            }

            // The margin keeps the content off the leader side. For example, Left with LeaderSize
            // 10 gives margins of 14, 4, 4, 4.
            switch (LeaderPosition)
            {
                case BubbleLeaderPosition.None:
                    _ContentContainer.Margin = new Thickness(SHADOW_SIZE + 1);
                    break;
                case BubbleLeaderPosition.Left:
                    _ContentContainer.Margin = new Thickness(LeaderSize + SHADOW_SIZE + 1, SHADOW_SIZE + 1, SHADOW_SIZE + 1, SHADOW_SIZE + 1);
                    break;
                case BubbleLeaderPosition.Right:
                    _ContentContainer.Margin = new Thickness(SHADOW_SIZE + 1, SHADOW_SIZE + 1, SHADOW_SIZE + 1 + LeaderSize, SHADOW_SIZE + 1);
                    break;
            }
        }

        private void RenderPath(Path path, double left, double top, double right, double bottom, double shadowSize)
        {
            // Builds one closed figure and replaces path.Data with it, so every call redraws the
            // whole shape. Every arc is clockwise with radius CornerRadius, and IsClosed draws the
            // last edge back to StartPoint.
            PathGeometry geo = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            geo.Figures.Add(figure);

            switch(LeaderPosition)
            {
                case BubbleLeaderPosition.None:
                    // With no leader, the trace starts just below the top-left corner and runs
                    // clockwise: top edge, right edge, bottom edge, then the closing left edge.
                    figure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left + CornerRadius, Y = top },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - CornerRadius, Y = top }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right, Y = top + CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right, Y = bottom - CornerRadius }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right - CornerRadius, Y = bottom },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left + CornerRadius, Y = bottom }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left, Y = bottom - CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });                    

                    break;
                case BubbleLeaderPosition.Left:
                    // With a Left leader, the body's left edge moves right by LeaderSize, so the
                    // space from left to left + LeaderSize holds only the leader.
                    figure.StartPoint = new Point() { X = left + LeaderSize, Y = top + CornerRadius };

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left + LeaderSize + CornerRadius, Y = top },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - 1 * CornerRadius, Y = top }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right, Y = top + CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right, Y = bottom - CornerRadius }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right - CornerRadius, Y = bottom },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left + LeaderSize + CornerRadius, Y = bottom }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left + LeaderSize, Y = bottom - CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    // On the way up the left edge, the leader leaves the body at the bottom of its
                    // base, goes out to the tip at x = left and comes back at top + LeaderTop.
                    // With LeaderTop 10 and LeaderSize 10, the outer base spans y 10 to 36 with
                    // its tip at 23. The inner path, with top 3 and shadow 0, spans 13 to 33 with
                    // its tip also at 23, so the two tips line up.
                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left + LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left, Y = top + LeaderTop + LeaderSize + shadowSize }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left + LeaderSize, Y = top + LeaderTop }
                    });

                    break;
                case BubbleLeaderPosition.Right:
                    // With a Right leader, the body's right edge sits at right - LeaderSize, and
                    // the leader is drawn on the way down that edge.
                    figure.StartPoint = new Point() { X = left, Y = top + CornerRadius };

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left + CornerRadius, Y = top },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - LeaderSize - CornerRadius, Y = top }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right - LeaderSize, Y = top + CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    // This mirrors the left leader: the base runs from top + LeaderTop down to top
                    // + LeaderTop + 2 * LeaderSize + 2 * shadowSize, with the tip at x = right
                    // halfway between.
                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - LeaderSize, Y = top + LeaderTop }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right, Y = top + LeaderTop + LeaderSize + shadowSize }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = right - LeaderSize, Y = bottom - CornerRadius }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = right - LeaderSize - CornerRadius, Y = bottom },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    });

                    figure.Segments.Add(new LineSegment()
                    {
                        Point = new Point { X = left + CornerRadius, Y = bottom }
                    });

                    figure.Segments.Add(new ArcSegment()
                    {
                        Point = new Point { X = left, Y = bottom - CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size() { Width = CornerRadius, Height = CornerRadius }
                    }); 

                    break;
            }            

            // Setting Data swaps in the new geometry. If LeaderPosition matches no case above, the
            // figure is left with no segments.
            path.Data = geo;
        }
    }
}
