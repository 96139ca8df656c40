// Use statements ************************************************************** 
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.BasicNWLEditor;

namespace PELTELOR.ElreVia.NWLEditor
{
    /// <summary>
    /// A rect control wrapper that wraps the control to be resized.
    /// </summary>
    public class ResizeWrapperControl : UserControl
    {
        /// <summary>
        /// Event handler of the control size change.
        /// </summary>
        public event EventHandler<ControlSizeChangedEventArgs> OnControlSizeChanged;

        /// <summary>
        /// Smallest width and height, in pixels, that MouseMovePreCheck lets the wrapped control
        /// keep.
        /// </summary>
        private const int SizeLimit = 8;
        /// <summary>
        /// Maps each ResizablePosition flag to its handle index in SmallRect, its cursor and its
        /// hit value. InitPositionDict fills it once and HitTest scans it.
        /// </summary>
        private readonly Dictionary<ResizablePosition, PositionInfo> PositionDict = new Dictionary<ResizablePosition, PositionInfo>();

        /// <summary>
        /// Multiplier for the Square margin taken off both sides of the parent area in
        /// RectTrackerMouseMove.
        /// </summary>
        private const int factorNum = 2;
        /// <summary>
        /// The position that the normal mouse cursor changed to a sizing cursor specified.
        /// </summary>
        public ResizablePosition ResizablePosition { get { return _resizablePos; } set { _resizablePos = value; } }
       
        /// <summary>
        /// The wrapped control's size, placed at (Square.Width, Square.Height) in wrapper
        /// coordinates; the eight handles are laid out around it.
        /// </summary>
        private Rectangle baseRect;
        /// <summary>
        /// The whole wrapper area in its own coordinates; HitTest ignores points outside it.
        /// </summary>
        private Rectangle ControlRect;
        /// <summary>
        /// Eight handle squares indexed by the *_INDEX constants: corners 0 to 3, then top, bottom,
        /// left and right.
        /// </summary>
        private readonly Rectangle[] SmallRect = new Rectangle[8];
        /// <summary>
        /// The four frame strips (top, left, bottom, right) that BuildFrame fills and that make up
        /// the wrapper's Region.
        /// </summary>
        private readonly Rectangle[] BoundRect = new Rectangle[4];

        /// <summary>
        /// Drawing surface from CreateGraphics; each Create call replaces it, and it is disposed
        /// with the wrapper.
        /// </summary>
        private Graphics g;
        /// <summary>
        /// Size of each handle, and also the frame margin added on every side of the wrapped
        /// control.
        /// </summary>
        private Size Square = new Size(6, 6);
        private Control currentControl;
        /// <summary>
        /// True until the first drag event of a press; that event only records the start point.
        /// </summary>
        private bool isFirst = true;
        /// <summary>
        /// Pointer position, in wrapper coordinates, of the previous drag event; drag deltas are
        /// measured from it.
        /// </summary>
        private Point prevLeftClick;
        /// <summary>
        /// The wrapped control's bounds, recorded while the left button is up. Mouse-up compares
        /// against them to decide whether OnControlSizeChanged fires.
        /// </summary>
        private Rectangle _orignPositon;
        /// <summary>
        /// Flags of the allowed handles. By default only the right, bottom and bottom-right handles
        /// respond, and moving the whole control is off.
        /// </summary>
        private ResizablePosition _resizablePos = ResizablePosition.Right | ResizablePosition.Bottom | ResizablePosition.BottomRight;
        /// <summary>
        /// Handle chosen by the last HitTest while the left button was up; a drag keeps using it.
        /// </summary>
        private HitPosition CurrHitPlace = new HitPosition();

        /// <summary>
        /// The maximum width and height allowed when the control is resizing. 
        /// </summary>
        public Size MaxResizableSize { get; set; }

        private const int reservedvalue = 2;

        /// <summary>
        /// Order matters here. InitializeComponent hooks the mouse and paint handlers and fills
        /// PositionDict. Create needs currentControl already set, because RefreshBounds reads its
        /// bounds. After that, the wrapper follows the wrapped control's disposal and visibility.
        /// </summary>
        public ResizeWrapperControl(Control theControl)
        {
            InitializeComponent();
            currentControl = theControl;
            this.Create();
            currentControl.Disposed += OnCurrentControlDispose;
            currentControl.VisibleChanged += this.VisibleChange;
        }

        /// <summary>
        /// When the wrapped control is disposed, the wrapper removes itself from its parent,
        /// ignoring any failure such as a missing parent, and then disposes itself in every case.
        /// </summary>
        private void OnCurrentControlDispose(object sender, EventArgs e)
        {
            try
            {
                Parent.Controls.Remove(this);
            }
            catch { }
            finally
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Do the actions if visibility changed.
        /// </summary>
        private void VisibleChange(object sender, EventArgs e)
        {
            // Mirrors the wrapped control's visibility, then hides every other STSnippetControl in
            // the same parent whose Tag is null. A missing parent ends in the swallowed exception.
            this.Visible = (sender as Control).Visible;

            try
            {
                foreach (var a in Parent.Controls)
                {
                    var tmp = a as STSnippetControl;
                    if (tmp != null && tmp.Tag == null)
                    {
                        if (a != currentControl)
                            tmp.Visible = false;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>   
        /// Create each component.  
        /// </summary>   
        public void Create()
        {
            // Bounds, region and handles are rebuilt first. Then the wrapper is raised above its
            // siblings, and the old Graphics is disposed and replaced.
            RefreshBounds();
            BringToFront();
            if (g != null)
            {
                g.Dispose();
            }
            g = CreateGraphics();
        }

        /// <summary>
        /// Refresh the bounds after the control is resized.
        /// </summary>
        private void RefreshBounds()
        {
            // The wrapper's bounds are the wrapped control's bounds grown by Square on every side,
            // plus one pixel. A control at (50, 40, 100, 30) gives a wrapper at (44, 34, 113, 43).
            int x = currentControl.Bounds.X - Square.Width;
            int y = currentControl.Bounds.Y - Square.Height;
            int h = currentControl.Bounds.Height + Square.Height * 2;
            int w = currentControl.Bounds.Width + Square.Width * 2;
            //Make sure usercontrol contains the resizable rectangle.
            Bounds = new Rectangle(x, y, w + 1, h + 1);
            // Must come after Bounds is set, because SetRectangles reads Bounds.Size for
            // ControlRect.
            Rect = currentControl.Bounds;

            // The old region is disposed before the frame path replaces it, so only the four
            // strips around the control belong to the wrapper.
            if (Region != null)
            {
                Region.Dispose();
            }
            //Only return the region near the outline rectangle and the selected snippet rectangle.
            Region = new Region(BuildFrame());
        }

        /// <summary>
        /// The current size of the selected snippet.
        /// </summary>
        public Size CurrentSizeCache
        {
            get
            {
                // Wrapper size minus both margins. Because RefreshBounds adds one extra pixel, a
                // 100 by 30 control reads back here as 101 by 31.
                return new Size(Bounds.Width - Square.Width * 2, Bounds.Height - Square.Height * 2);
            }
        }

        /// <summary>  
        /// Clean up your resources.  
        /// </summary>  
        protected override void Dispose(Boolean disposing)
        {
            // Disposing the wrapper also disposes the wrapped control. Its handlers are removed
            // first, so that disposal does not call back into OnCurrentControlDispose.
            if (disposing)
            {
                if (g != null)
                {
                    g.Dispose();
                }
                if (currentControl != null)
                {
                    currentControl.Disposed -= OnCurrentControlDispose;
                    currentControl.VisibleChanged -= this.VisibleChange;
                    currentControl.Dispose();
                    currentControl = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Building the frame.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath BuildFrame()
        {
            // Strips are in wrapper coordinates. For a 100 by 30 control with 6-pixel squares they
            // are top (0, 0, 113, 7), left (0, 7, 7, 37), bottom (7, 35, 108, 8) and right (105,
            // 7, 8, 29), each reaching one pixel into the control's area.
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            BoundRect[0] = new Rectangle(0, 0, currentControl.Width + Square.Width * 2 + 1, Square.Height + 1);
            BoundRect[1] = new Rectangle(0, Square.Height + 1, Square.Width + 1, currentControl.Bounds.Height + Square.Height + 1);
            BoundRect[2] = new Rectangle(Square.Width + 1, currentControl.Bounds.Height + Square.Height - 1, currentControl.Width + Square.Width + 2, Square.Height + 2);
            BoundRect[3] = new Rectangle(currentControl.Width + Square.Width - 1, Square.Height + 1, Square.Width + 2, currentControl.Height - 1);

            path.AddRectangle(BoundRect[0]);
            path.AddRectangle(BoundRect[1]);
            path.AddRectangle(BoundRect[2]);
            path.AddRectangle(BoundRect[3]);


            return path;
        }

        /// <summary>
        /// Drawing the shape and the resizable rectangles.
        /// </summary>
        public void Draw()
        {
            // Paints with the Graphics taken in Create, not the paint event's; any drawing failure
            // is swallowed.
            try
            {
                // Fills the strips white, then draws an outline halfway into the margin, (3, 3,
                // 107, 37) in the 100 by 30 example, then draws the eight handles white with black
                // borders.
                g.FillRectangles(Brushes.White, BoundRect);
                Rectangle rect = new Rectangle(BoundRect[0].X + Square.Height / 2, BoundRect[0].Y + Square.Height / 2, BoundRect[0].Width - Square.Width, BoundRect[1].Height);
                g.DrawRectangle(Pens.Black, rect);
                g.FillRectangles(Brushes.White, SmallRect);
                g.DrawRectangles(Pens.Black, SmallRect);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Initialize the existing position statement, aim for checking the setting values in the property page.
        /// </summary>
        private void InitPositionDict() {
            // These Index values match the *_INDEX constants that SetRectangles uses, so each flag
            // finds its own handle square.
            PositionDict[ResizablePosition.TopLeft] = new PositionInfo()
            {
                Index = 0,
                Cursor = Cursors.SizeNWSE,
                Hitposition = HitPosition.TOPLEFT
            };
            PositionDict[ResizablePosition.BottomRight] = new PositionInfo()
            {
                Index = 3,
                Cursor = Cursors.SizeNWSE,
                Hitposition = HitPosition.BOTTOMRIGHT
            };
            PositionDict[ResizablePosition.TopRight] = new PositionInfo()
            {
                Index = 1,
                Cursor = Cursors.SizeNESW,
                Hitposition = HitPosition.TOPRIGHT
            };
            PositionDict[ResizablePosition.BottomLeft] = new PositionInfo()
            {
                Index = 2,
                Cursor = Cursors.SizeNESW,
                Hitposition = HitPosition.BOTTOMLEFT
            };
            PositionDict[ResizablePosition.Top] = new PositionInfo()
            {
                Index = 4,
                Cursor = Cursors.SizeNS,
                Hitposition = HitPosition.TOP
            };
            PositionDict[ResizablePosition.Bottom] = new PositionInfo()
            {
                Index = 5,
                Cursor = Cursors.SizeNS,
                Hitposition = HitPosition.BOTTOM
            };
            PositionDict[ResizablePosition.Left] = new PositionInfo()
            {
                Index = 6,
                Cursor = Cursors.SizeWE,
                Hitposition = HitPosition.LEFT
            };
            PositionDict[ResizablePosition.Right] = new PositionInfo()
            {
                Index = 7,
                Cursor = Cursors.SizeWE,
                Hitposition = HitPosition.RIGHT
            };

            // SizeAll has no handle, and index -1 keeps HitTest from matching it. A press outside
            // every handle leaves the hit as NONE, which MouseMove_None turns into a move when
            // this flag is set.
            PositionDict[ResizablePosition.SizeAll] = new PositionInfo()
            {
                Index = -1,
                Cursor = Cursors.SizeNWSE,
                Hitposition = HitPosition.NONE
            };
        }

        /// <summary>
        /// Called only while the left button is not held. A point outside the wrapper sets the
        /// arrow cursor and keeps the previous hit. Otherwise the hit resets to NONE, and the first
        /// enabled handle that contains the point sets the cursor and the hit. A flag counts as
        /// enabled only when all its bits are in ResizablePosition.
        /// </summary>
        private void HitTest(int x, int y)
        {
            Point locate = new Point(x, y);
            if (!ControlRect.Contains(locate))
            {
                Cursor.Current = Cursors.Arrow;
                return;
            }
            
            this.CurrHitPlace = HitPosition.NONE;
            foreach (var t in PositionDict) {
                //Check whether the corresponding resizable rectangle is settable and whether it contains the mouse locations.
                if ((_resizablePos & t.Key) == t.Key && t.Value.Index >= 0 && SmallRect[t.Value.Index].Contains(locate))
                {
                    Cursor.Current = t.Value.Cursor;
                    this.CurrHitPlace = t.Value.Hitposition;
                    return;
                }
            }
        }

        #region MouseMoveAction

        private const int SINGLE_BORDER = 1;
        private const int DOUBLE_BORDER = 2;

        /// <summary>
        ///  Identify the hit statement.
        /// </summary>
        private enum HitPosition
        {
            /// <summary>
            /// Which handle the current drag resizes; NONE means moving the whole control, if that
            /// is allowed.
            /// </summary>
            NONE, TOP, RIGHT, BOTTOM, LEFT, TOPLEFT, TOPRIGHT, BOTTOMLEFT, BOTTOMRIGHT
        }

        /// <summary>
        /// Ties one ResizablePosition flag to its handle index, cursor and hit value.
        /// </summary>
        private sealed class PositionInfo
        {
            public int Index;
            public Cursor Cursor;
            public HitPosition Hitposition;
        }

        /// <summary>  
        /// The index of the top-left rectangle acting as a statement.  
        /// </summary>  
        private const int TOPLEFT_INDEX = 0;
        /// <summary>  
        /// The index of the bottom-right rectangle acting as a statement.  
        /// </summary>  
        private const int BOTTOMRIGHT_INDEX = 3;
        /// <summary>  
        /// The index of the top-right rectangle acting as a statement.  
        /// </summary>  
        private const int TOPRIGHT_INDEX = 1;
        /// <summary>  
        /// The index of the bottom-left rectangle acting as a statement.  
        /// </summary>  
        private const int BOTTOMLEFT_INDEX = 2;
        /// <summary>  
        /// The index of the top rectangle acting as a statement.  
        /// </summary>  
        private const int TOP_INDEX = 4;
        /// <summary>  
        /// The index of the bottom rectangle acting as a statement.  
        /// </summary>  
        private const int BOTTOM_INDEX = 5;
        /// <summary>  
        /// The index of the left rectangle acting as a statement.  
        /// </summary>  
        private const int LEFT_INDEX = 6;
        /// <summary>  
        /// The index of the right rectangle acting as a statement.  
        /// </summary>  
        private const int RIGHT_INDEX = 7;

        /// <summary>
        /// Order of the strips in BoundRect, as BuildFrame fills it.
        /// </summary>
        private const int BOUNDRECT_TOP_INDEX = 0;
        private const int BOUNDRECT_LEFT_INDEX = 1;
        private const int BOUNDRECT_BOTTOM_INDEX = 2;
        private const int BOUNDRECT_RIGHT_INDEX = 3;

        /// <summary>
        /// When the mousedown event is triggered, if the mause is moving while the left button is still pressing, do the mouse move action, else do nothing.
        /// </summary>
        public void Mouse_Move(object sender, MouseEventArgs e)
        {
            // Each drag event either corrects a too-small control or applies one resize step,
            // never both.
            if (!MouseMovePreCheck(e))
            {
                return;
            }
            DoMouseMoveAction(e);
        }

        private bool MouseMovePreCheck(MouseEventArgs e)
        {
            if (e == null)
                return false;

            // A control shorter than SizeLimit is raised to it and the event is dropped. Height is
            // fixed before width, so if both are too small, width is fixed on a later event.
            if (currentControl.Height < SizeLimit)
            {
                currentControl.Height = SizeLimit;
                return false;
            }

            if (currentControl.Width < SizeLimit)
            {
                currentControl.Width = SizeLimit;
                return false;
            }

            return true;
        }

        private void DoMouseMoveAction(MouseEventArgs e)
        {
            // Dispatches by the handle chosen while hovering; each handler still checks its own
            // flag.
            switch(CurrHitPlace)
            {
                case HitPosition.NONE:
                    MouseMove_None(e); 
                    break;
                case HitPosition.TOP:
                    MouseMove_Top(e);
                    break;
                case HitPosition.RIGHT:
                    MouseMove_Right(e);
                    break;
                case HitPosition.BOTTOM:
                    MouseMove_Bottom(e);
                    break;
                case HitPosition.LEFT:
                    MouseMove_Left(e);
                    break;
                case HitPosition.TOPLEFT:
                    MouseMove_TopLeft(e);
                    break;
                case HitPosition.TOPRIGHT:
                    MouseMove_TopRight(e);
                    break;
                case HitPosition.BOTTOMLEFT:
                    MouseMove_BottomLeft(e);
                    break;
                case HitPosition.BOTTOMRIGHT:
                    MouseMove_BottomRight(e);
                    break;
            }
        }

        private void MouseMove_None(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.SizeAll) == ResizablePosition.SizeAll)
            {
                // Moves the control by the pointer delta since the last event: going from (10, 10)
                // to (14, 7) shifts it 4 right and 3 up.
                currentControl.Location = new Point(currentControl.Location.X + e.X - prevLeftClick.X, currentControl.Location.Y + e.Y - prevLeftClick.Y);
            }
        }

        private void MouseMove_Top(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.Top) == ResizablePosition.Top)
            {
                // Dragging up 5 pixels (e.Y 10, previous 15) adds 5 to the height. Top follows
                // only while the height stays above SizeLimit, so the bottom edge holds still
                // during a normal drag.
                currentControl.Height = currentControl.Height - e.Y + prevLeftClick.Y;
                if (currentControl.Height > SizeLimit)
                {
                    currentControl.Top = currentControl.Top + e.Y - prevLeftClick.Y;
                }
            }
        }

        private void MouseMove_Right(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.Right) == ResizablePosition.Right)
            {
                // Width comes from screen positions, pointer X minus the control's left edge,
                // rather than from deltas. A control at screen X 200 with the pointer at 350 gives
                // 150, clipped to MaxResizableSize.Width.
                Point parentScreenLocate = currentControl.Parent.PointToScreen(currentControl.Location);
                Point currScreenLocate = PointToScreen(e.Location);
                int expectedWidth = currScreenLocate.X - parentScreenLocate.X;
                if (expectedWidth > MaxResizableSize.Width)
                {
                    expectedWidth = MaxResizableSize.Width;
                }
                currentControl.Width = expectedWidth;
            }
        }

        private void MouseMove_Bottom(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.Bottom) == ResizablePosition.Bottom)
            {
                // Same as the right edge but on Y: height is pointer Y minus the control's top
                // edge on screen, clipped to MaxResizableSize.Height.
                Point parentScreenLocate = currentControl.Parent.PointToScreen(currentControl.Location);
                Point currScreenLocate = PointToScreen(e.Location);
                int expectedHeight = currScreenLocate.Y - parentScreenLocate.Y;
                if (expectedHeight > MaxResizableSize.Height)
                {
                    expectedHeight = MaxResizableSize.Height;
                }
                currentControl.Height = expectedHeight;
            }
        }

        private void MouseMove_Left(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.Left) == ResizablePosition.Left)
            {
                // Mirror of the top edge on X: width grows by the leftward drag, and Left follows
                // only while the width stays above SizeLimit.
                currentControl.Width = currentControl.Width - e.X + prevLeftClick.X;
                if (currentControl.Width > SizeLimit)
                {
                    currentControl.Left = currentControl.Left + e.X - prevLeftClick.X;
                }
            }
        }

        private void MouseMove_TopLeft(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.TopLeft) == ResizablePosition.TopLeft)
            {
                // Applies the top-edge step, then the left-edge step.
                currentControl.Height = currentControl.Height - e.Y + prevLeftClick.Y;
                if (currentControl.Height > SizeLimit)
                {
                    currentControl.Top = currentControl.Top + e.Y - prevLeftClick.Y; 
                }
                currentControl.Width = currentControl.Width - e.X + prevLeftClick.X;
                if (currentControl.Width > SizeLimit)
                {
                    currentControl.Left = currentControl.Left + e.X - prevLeftClick.X;
                }
            }
        }

        private void MouseMove_TopRight(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.TopRight) == ResizablePosition.TopRight)
            {
                // The top edge works as in MouseMove_Top; the right side grows directly by the X
                // delta.
                currentControl.Height = currentControl.Height - e.Y + prevLeftClick.Y;
                if (currentControl.Height > SizeLimit)
                {
                    currentControl.Top = currentControl.Top + e.Y - prevLeftClick.Y;
                }
                currentControl.Width = currentControl.Width + e.X - prevLeftClick.X;
            }
        }
       
        private void MouseMove_BottomLeft(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.BottomLeft) == ResizablePosition.BottomLeft)
            {
                // Height grows by the Y delta, and the left side follows MouseMove_Left.
                currentControl.Height = currentControl.Height + e.Y - prevLeftClick.Y;
                currentControl.Width = currentControl.Width - e.X + prevLeftClick.X;
                if (currentControl.Width > SizeLimit)
                {
                    currentControl.Left = currentControl.Left + e.X - prevLeftClick.X; 
                }
            }
        }

        private void MouseMove_BottomRight(MouseEventArgs e)
        {
            if ((_resizablePos & ResizablePosition.BottomRight) == ResizablePosition.BottomRight)
            {
                //If the height is greater than the maximun value, then set the height to the maximum value.
                Point parentScreenLocate = currentControl.Parent.PointToScreen(currentControl.Location);
                // Combines the screen-based width and height of MouseMove_Right and
                // MouseMove_Bottom, each clipped separately to MaxResizableSize.
                Point currScreenLocate = PointToScreen(e.Location);
                int expectedHeight = currScreenLocate.Y - parentScreenLocate.Y;
                if (expectedHeight > MaxResizableSize.Height)
                {
                    expectedHeight = MaxResizableSize.Height;
                }
                
                int expectedWidth = currScreenLocate.X - parentScreenLocate.X;
                if (expectedWidth > MaxResizableSize.Width)
                {
                    expectedWidth = MaxResizableSize.Width;
                }

                currentControl.Height = expectedHeight;
                currentControl.Width = expectedWidth;
            }
        }
        #endregion

        private void RectTrackerMouseMove(object sender, MouseEventArgs e)
        {
            // Drives the whole interaction. While the left button is up, it records the start
            // bounds and picks the handle. While dragging, it ignores pointers outside the parent
            // area, takes the first event as the start point, then applies one step, rebuilds the
            // frame and hides the other snippet controls.
            if (!MouseMoveFilter(e))
            {
                return;
            }

            Point screenLocate = PointToScreen(e.Location);
            currentControl.BringToFront();
            // The wrapper is raised after the wrapped control, so its frame stays above it.
            BringToFront();

            // The valid area is the parent's client area on screen, shrunk by Square on each side.
            // A 400 by 300 parent at screen (100, 50) gives (106, 56, 388, 288).
            Rectangle globalRect = Parent.RectangleToScreen(Parent.ClientRectangle);
            Rectangle validArea = new Rectangle(new Point(globalRect.Location.X + Square.Width, globalRect.Location.Y + Square.Height), 
                new Size(globalRect.Width - Square.Width * factorNum, globalRect.Height - Square.Height * factorNum));

            if (!validArea.Contains(screenLocate))
            {
                return;
            }
            //Do not do anything in the first moving.
            if (isFirst)
            {
                prevLeftClick = new Point(e.X, e.Y);
                isFirst = false;
                return;
            }

            Mouse_Move(this, e);
            // The start point is updated after the step and before Create moves the wrapper, so
            // the next delta is measured from this event.
            prevLeftClick = new Point(e.X, e.Y);
            Create();

            try
            {
                // Same sibling hiding as in VisibleChange, here reached through the wrapped
                // control's parent.
                foreach (var a in currentControl.Parent.Controls)
                {
                    var tmp = a as STSnippetControl;
                    if (tmp != null && tmp.Tag == null)
                    {
                        if (a != currentControl)
                            tmp.Visible = false;
                    }
                }
            }
            catch (Exception) { }
        }

        private bool MouseMoveFilter(MouseEventArgs e)
        {
            // With the left button up, this resets the drag, shows the wrapper, records the bounds
            // for mouse-up, hit-tests and returns false. With the button down, it drops events at
            // the same position as the previous one.
            if (e.Button != MouseButtons.Left)
            {
                isFirst = true;
                Visible = true;
                _orignPositon = currentControl.Bounds;

                HitTest(e.X, e.Y);

                return false;
            }

            if ((e.X == prevLeftClick.X) && (e.Y == prevLeftClick.Y))
            {
                return false;
            }

            return true;
        }

        private void RectTrackerMouseUp(object sender, MouseEventArgs e)
        {
            // Rebuilds the frame for the final size. The event fires, with the wrapped control as
            // sender, only when its bounds differ from those recorded before the press and a
            // handler is attached.
            Create();            
            Visible = true;
            if (!currentControl.Bounds.Equals(_orignPositon) && OnControlSizeChanged != null)
            {
                ControlSizeChangedEventArgs eventArgs = new ControlSizeChangedEventArgs(_orignPositon, currentControl.Bounds);
                OnControlSizeChanged(currentControl, eventArgs);
            }
        }

        private void RectTrackerPaint(object sender, PaintEventArgs e)
        {
            Draw();
        }

        public Rectangle Rect
        {
            get
            {
                return baseRect;
            }
            set
            {
                //Setting baseRect to be a relative rect.
                int r = Square.Width;
                int t = Square.Height;
                int h = value.Height;
                int w = value.Width;

                // Only the size of the value is kept. The rectangle always sits at the control's
                // offset inside the wrapper, and the handles are rebuilt from it.
                baseRect = new Rectangle(r, t, w, h);
                SetRectangles();
            }
        }

        private void SetRectangles()
        {
            // Handles sit just outside baseRect. For (6, 6, 100, 30), the corners are at (0, 0),
            // (106, 0), (0, 36) and (106, 36), the top and bottom middles at X 53, and the left
            // and right middles at Y 18.
            SmallRect[TOPLEFT_INDEX] = new Rectangle(new Point(baseRect.X - Square.Width, baseRect.Y - Square.Height), Square);
            SmallRect[TOP_INDEX] = new Rectangle(new Point(baseRect.X + baseRect.Width / 2 - Square.Width / 2, baseRect.Y - Square.Height), Square);
            SmallRect[TOPRIGHT_INDEX] = new Rectangle(new Point(baseRect.X + baseRect.Width, baseRect.Y - Square.Height), Square);

            SmallRect[BOTTOMLEFT_INDEX] = new Rectangle(new Point(baseRect.X - Square.Width, baseRect.Y + baseRect.Height), Square);
            SmallRect[BOTTOM_INDEX] = new Rectangle(new Point(baseRect.X + baseRect.Width / 2 - Square.Width / 2, baseRect.Y + baseRect.Height), Square);
            SmallRect[BOTTOMRIGHT_INDEX] = new Rectangle(new Point(baseRect.X + baseRect.Width, baseRect.Y + baseRect.Height), Square);

            SmallRect[LEFT_INDEX] = new Rectangle(new Point(baseRect.X - Square.Width, baseRect.Y + baseRect.Height / 2 - Square.Height / 2), Square);
            SmallRect[RIGHT_INDEX] = new Rectangle(new Point(baseRect.X + baseRect.Width, baseRect.Y + baseRect.Height / 2 - Square.Height / 2), Square);
            // ControlRect covers the whole wrapper, so this must run after Bounds is updated.
            ControlRect = new Rectangle(new Point(0, 0), Bounds.Size);
        }

        /// <summary>   
        /// Create each component.  
        /// </summary>   
        private void InitializeComponent()
        {
            SuspendLayout();

            BackColor = System.Drawing.Color.Transparent;
            Name = "CRectControl";
            Paint += RectTrackerPaint;
            MouseMove += RectTrackerMouseMove;
            MouseUp += RectTrackerMouseUp;
            ResumeLayout(false);
            InitPositionDict();
        }
    }
}
