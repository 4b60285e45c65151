/*
 * Draws a speech-bubble outline around arbitrary content. A Bubble takes three named parts from
 * its control template: an outer path, an optional inner path and a content presenter. It redraws
 * both paths whenever the presenter's size changes or LeaderPosition is set. Render derives the
 * bubble's width and height from the presenter's actual size and asks RenderPath to build a closed
 * rounded figure for each path. It then pads the presenter so the content sits inside the body
 * rather than under the leader. The outer path is drawn SHADOW_SIZE units larger on every side
 * than the inner one, which leaves a band of that width between the two outlines.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BubbleTest
{
    public class Bubble : ContentControl
    {
        #region Constants and Fields

        /// <summary>
        /// Radius of every rounded corner. It is used both as the arc size and as the distance each
        /// straight edge stops short of a corner. It has no change callback, so a new value only
        /// shows at the next render.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius", typeof(int), typeof(Bubble), new PropertyMetadata(null));

        /// <summary>
        /// Horizontal depth of the leader triangle. It widens the bubble by this amount and also
        /// sets the leader's vertical reach, since the leader base spans 2 * LeaderSize plus twice
        /// the shadow size.
        /// </summary>
        public static readonly DependencyProperty LeaderSizeProperty = DependencyProperty.Register(
            "LeaderSize", typeof(int), typeof(Bubble), new PropertyMetadata(null));

        /// <summary>
        /// Distance from the path's top down to the upper corner of the leader base. Like
        /// LeaderSize, it only takes effect at the next render.
        /// </summary>
        public static readonly DependencyProperty LeaderTopProperty = DependencyProperty.Register(
            "LeaderTop", typeof(int), typeof(Bubble), new PropertyMetadata(null));

        /// <summary>
        /// Side that carries the leader, or none. Unlike the other three properties, setting it
        /// calls OnPropertyChanged and redraws at once.
        /// </summary>
        public static readonly DependencyProperty LeaderPositionProperty = DependencyProperty.Register(
            "LeaderPosition", typeof(BubbleLeaderPosition), typeof(Bubble), new PropertyMetadata(OnPropertyChanged));

        /// <summary>
        /// Inset of the inner path from the outer one on every side. It is also the extra height
        /// added at each end of the outer leader's base, so the outer leader encloses the inner
        /// one.
        /// </summary>
        private const int SHADOW_SIZE = 3;

        /// <summary>
        /// These template parts stay null until a template is applied, and Render does nothing
        /// while the outer path or the presenter is missing.
        /// </summary>
        private Path _OuterPath;
        private Path _InnerPath;
        private ContentPresenter _ContentContainer;

        #endregion

        #region Constructors and Destructors

        public Bubble()
        {
            // Makes the control look up its default style, and so its template, under the Bubble
            // type.
            DefaultStyleKey = typeof(Bubble);
        }

        #endregion

        #region Public Properties

        public int CornerRadius
        {
            get
            {
                return (int)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        public int LeaderSize
        {
            get
            {
                return (int)GetValue(LeaderSizeProperty);
            }
            set
            {
                SetValue(LeaderSizeProperty, value);
            }
        }

        public int LeaderTop
        {
            get
            {
                return (int)GetValue(LeaderTopProperty);
            }
            set
            {
                SetValue(LeaderTopProperty, value);
            }
        }

        public BubbleLeaderPosition LeaderPosition
        {
            get
            {
                return (BubbleLeaderPosition)GetValue(LeaderPositionProperty);
            }
            set
            {
                SetValue(LeaderPositionProperty, value);
            }
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are found by these names. A part that exists under the name but has a
            // different type makes the cast throw.
            _OuterPath = (Path)GetTemplateChild("OuterPath");
            _InnerPath = (Path)GetTemplateChild("InnerPath");
            _ContentContainer = (ContentPresenter)GetTemplateChild("ContentContainer");

            // Redrawing is tied to the presenter's size, because the geometry is computed from its
            // ActualWidth and ActualHeight. The inner path is optional and is not needed to hook
            // the event.
            if (_OuterPath != null && _ContentContainer != null)
            {
                _ContentContainer.SizeChanged += OnSizeChanged;

            }
        }

        #endregion

        #region Methods

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Shared callback registered only for LeaderPosition; sender is the Bubble whose value
        /// changed.
        /// </summary>
        private static void OnPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as Bubble).Render();
        }

        protected void Render()
        {
            if (_ContentContainer == null || _OuterPath == null)
            {
                return;
            }

            // Adds a 2-unit and a 6-unit allowance plus LeaderSize to the presenter's size.
            // Example: a 100 x 40 presenter with LeaderSize 10 gives 118 x 48, so the outer path
            // spans (0,0) to (118,48).
            double width = _ContentContainer.ActualWidth + 2 + 6 + LeaderSize;
            double height = _ContentContainer.ActualHeight + 2 + 6;

            RenderPath(_OuterPath, 0, 0, width, height, SHADOW_SIZE);

            if (_InnerPath != null)
            {
                // The inner path is inset SHADOW_SIZE on every side and drawn with shadowSize 0.
                // In the 118 x 48 example it spans (3,3) to (115,45).
                RenderPath(_InnerPath, SHADOW_SIZE, SHADOW_SIZE, width - SHADOW_SIZE, height - SHADOW_SIZE, 0);
            }

            // Padding keeps content clear of the leader. With the leader on the Left, the left
            // margin is LeaderSize + SHADOW_SIZE + 1 (14 when LeaderSize is 10). With it on the
            // Right, the right margin grows by LeaderSize. With None, the margin is 4 all round.
            switch (LeaderPosition)
            {
                case BubbleLeaderPosition.None:
                    _ContentContainer.Margin = new Thickness(4, 4, 4, 4);
                    break;
                case BubbleLeaderPosition.Left:
                    _ContentContainer.Margin = new Thickness(LeaderSize + SHADOW_SIZE + 1, 4, 4, 4);
                    break;
                case BubbleLeaderPosition.Right:
                    _ContentContainer.Margin = new Thickness(4, 4, 4 + LeaderSize, 4);
                    break;
            }
        }

        /// <summary>
        /// Builds one figure, clockwise from the upper-left corner. Each corner is a quarter-circle
        /// ArcSegment of radius CornerRadius and each edge is a LineSegment. IsClosed draws the
        /// last edge back to StartPoint. The body loses LeaderSize on the leader's side, and
        /// shadowSize only changes the height of the leader's base.
        /// </summary>
        private void RenderPath(Path path, double left, double top, double right, double bottom, double shadowSize)
        {
            var geometry = new PathGeometry();
            var pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            geometry.Figures.Add(pathFigure);

            // Any other value leaves the figure without segments.
            switch (LeaderPosition)
            {
                case BubbleLeaderPosition.None:
                    pathFigure.StartPoint = new Point { X = left, Y = top + CornerRadius };
                    
                    // Top left corner and top edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = left + CornerRadius, Y = top },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - CornerRadius, Y = top } });

                    // Top right corner and right edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = right, Y = top + CornerRadius },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right, Y = bottom - CornerRadius } });

                    // Bottom right corner and bottom edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = right - CornerRadius, Y = bottom },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left + CornerRadius, Y = bottom } });

                    // Bottom left corner
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = left, Y = bottom - CornerRadius },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    break;

                case BubbleLeaderPosition.Left:
                    // The body starts LeaderSize to the right of left, leaving that strip for the
                    // leader.
                    pathFigure.StartPoint = new Point { X = left + LeaderSize, Y = top + CornerRadius };

                    // Top left corner and top edge
                    pathFigure.Segments.Add(new ArcSegment
                    { 
                        Point = new Point { X = left + LeaderSize + CornerRadius, Y = top },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                    });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - CornerRadius, Y = top } });

                    // Top right corner and right edge
                    pathFigure.Segments.Add(new ArcSegment
                    { 
                        Point = new Point { X = right, Y = top + CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                    });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right, Y = bottom - CornerRadius } });

                    // Bottom right corner and bottom edge
                    pathFigure.Segments.Add(new ArcSegment
                    { 
                        Point = new Point { X = right - CornerRadius, Y = bottom },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                    });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left + LeaderSize + CornerRadius, Y = bottom } });

                    // Bottom left corner
                    pathFigure.Segments.Add(new ArcSegment
                    { 
                        Point = new Point { X = left + LeaderSize, Y = bottom - CornerRadius },
                        SweepDirection = SweepDirection.Clockwise,
                        Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                    });
                    // The left leader is drawn upward. The left edge stops at the lower base
                    // corner, goes out to the tip at x = left, and returns to the upper base
                    // corner at top + LeaderTop; closing the figure then runs up to StartPoint.
                    // Example with LeaderTop 10 and LeaderSize 10: the outer path (top 0, shadow
                    // 3) has its base from 36 to 10 and its tip at 23. The inner path (top 3,
                    // shadow 0) has its base from 33 to 13 and its tip also at 23, so the outer
                    // base is 3 longer at each end.
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left + LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize } });

                    // Leader
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left, Y = top + LeaderTop + LeaderSize + shadowSize } });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left + LeaderSize, Y = top + LeaderTop } });
                    break;

               case BubbleLeaderPosition.Right:
                    pathFigure.StartPoint = new Point { X = left, Y = top + CornerRadius };
                    
                    // Top left corner and top edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = left + CornerRadius, Y = top },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    // The top edge stops short of the leader strip on the right.
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - LeaderSize - CornerRadius, Y = top } });

                    // Top right corner and right edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = right - LeaderSize, Y = top + CornerRadius },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    // The right leader is drawn downward along the body's right edge. It runs from
                    // top + LeaderTop out to the tip at x = right and back to the lower base
                    // corner, using the same vertical offsets as the left leader.
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - LeaderSize, Y = top + LeaderTop } });

                    // Leader
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right, Y = top + LeaderTop + LeaderSize + shadowSize } });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - LeaderSize, Y = top + LeaderTop + 2 * LeaderSize + 2 * shadowSize } });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = right - LeaderSize, Y = bottom - CornerRadius } });

                    // Bottom right corner and bottom edge
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = right - LeaderSize - CornerRadius, Y = bottom },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    pathFigure.Segments.Add(new LineSegment { Point = new Point { X = left + CornerRadius, Y = bottom } });

                    // Bottom left corner
                    pathFigure.Segments.Add(new ArcSegment
                        { 
                            Point = new Point { X = left, Y = bottom - CornerRadius },
                            SweepDirection = SweepDirection.Clockwise,
                            Size = new Size{ Width = CornerRadius, Height = CornerRadius }
                        });
                    break;
            }

            // The whole geometry is replaced on each render rather than the previous one being
            // edited.
            path.Data = geometry;
        }

        #endregion
    }
}
