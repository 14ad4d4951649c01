/*
 * Lets a borderless window be dragged by its header and resized from its right and bottom edges,
 * using mouse events on the window and on the header. A press records a start point and the
 * window's original geometry, then captures the mouse. Each later move on the window applies the
 * pointer's offset from that start, and mouse-up ends the drag. The field currentCursor carries
 * the mode between these handlers: Arrow means move, a sizing cursor means resize, and null means
 * no drag. While LockWindow is set, these operations run only with Alt held, and Ctrl clicks store
 * or restore geometry through PositionSaver.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TalsaLia.util
{
    public class NoBorderWindowResizeHandler
    {
        private Window window;
        /// <summary>
        /// Set when a press starts a drag and read on every move. It stays fixed during the drag
        /// even though window.Cursor is recomputed on each move.
        /// </summary>
        Cursor currentCursor = null;
        /// <summary>
        /// Start point of the drag: a converted screen position when moving, but a window-relative
        /// position when resizing.
        /// </summary>
        Point pos;
        double orgLeft, orgTop;
        double orgWidth, orgHeight;

        private List<UIElement> exceptionList = new List<UIElement>();
        public const int BORDER_WIDTH = 5;
        public const int HEADER_HEIGHT = 50;

        /// <summary>
        /// Filled by HitTestResultCallback during each header press and cleared before the next hit
        /// test.
        /// </summary>
        private List<DependencyObject> hitResultList = new List<DependencyObject>();

        private bool lockWindow;
        private UIElement header;

        public NoBorderWindowResizeHandler(Window window,UIElement header, UIElement[] exceptionList = null)
        {
            this.window = window;
            this.header = header;
            if (exceptionList != null)
            {
                this.exceptionList.AddRange(exceptionList);
            }
            window.MouseDown += OnMouseDown;
            window.MouseUp += OnMouseUp;
            window.MouseMove += OnMouseMove;
            header.MouseDown += OnMouseDownMoveWindow;
            // PositionSaver is still null here, so this assignment stores nothing. It must be
            // assigned afterwards for locking to save geometry.
            LockWindow = false;
            LockWindowAllowExtendedOperations = true;
        }


        


        /// <summary>
        /// Collects visual hits that are visible, not a Border and not in the exception list.
        /// Returning Continue makes the hit test visit every element under the point rather than
        /// stopping at the topmost.
        /// </summary>
        public HitTestResultBehavior HitTestResultCallback(HitTestResult result)
        {
            if (!(result.VisualHit is System.Windows.Controls.Border)
                && !exceptionList.Contains(result.VisualHit)
                && ((System.Windows.UIElement)result.VisualHit).IsVisible)
            {
                hitResultList.Add(result.VisualHit);
            }
            return HitTestResultBehavior.Continue;
        }

        private void OnMouseDownMoveWindow(object sender, MouseButtonEventArgs e)
        {
            // A locked window ignores header drags unless extended operations are allowed and Alt
            // is held.
            if (LockWindow)
                if (!LockWindowAllowExtendedOperations || !(   Keyboard.IsKeyDown( Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt) ) )
                    return;

            hitResultList.Clear();
            Point posInHeaderRegion = e.GetPosition(header);
            VisualTreeHelper.HitTest(header, null, new HitTestResultCallback(HitTestResultCallback), new PointHitTestParameters(posInHeaderRegion));
            // A move starts only when exactly one qualifying element lies under the point. A press
            // that hits more than one, such as a visible child control over the header, starts no
            // move.
            if (hitResultList.Count == 1)
            {
                if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
                {
                    currentCursor = Cursors.Arrow;

                    // The screen point is converted the same way as in OnMouseMove, so the two
                    // points can be subtracted directly to get the drag offset.
                    pos = UITool.realPixelsToWpf(Window.GetWindow(window), window.PointToScreen(Mouse.GetPosition(window)));
                    orgLeft = window.Left;
                    orgTop = window.Top;

                    // Capturing keeps mouse-move and mouse-up events coming to the captured
                    // element while the pointer leaves the header or window.
                    Mouse.Capture((UIElement)sender);
                }
            }
        }

        /// <summary>
        /// Under a lock with extended operations, Alt+Ctrl stores geometry and Ctrl alone restores
        /// it. Alt alone falls through to resizing, and any other press on a locked window does
        /// nothing.
        /// </summary>
        void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LockWindow)
            {
                if ( LockWindowAllowExtendedOperations )
                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        if ( LockWindowAllowExtendedOperations )
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                if( PositionSaver != null )
                                {
                                    PositionSaver.storePosition();
                                    PositionSaver.storeSize();
                                }
                                return;
                            }
                    }


                if (LockWindowAllowExtendedOperations)
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (PositionSaver != null)
                        {
                            PositionSaver.restorePosition();
                            PositionSaver.restoreSize(); 
                        }
                        return;
                    }
            }
            if (LockWindow)
                if (!LockWindowAllowExtendedOperations || !(Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                    return;

            // window.Cursor was set by the last OnMouseMove via getCursor, so a non-Arrow cursor
            // means the press landed on a sizing edge. The start point here is window-relative,
            // unlike the screen point used for moving.
            if (window.Cursor != Cursors.Arrow)
            {
                currentCursor = window.Cursor;
                pos = Mouse.GetPosition(window);
                orgWidth = window.Width;
                orgHeight = window.Height;

                Mouse.Capture((UIElement)sender);
            }

            e.Handled = false;
        }

        void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing currentCursor stops both the move and resize branches in OnMouseMove until
            // the next press.
            Mouse.Capture(null);
            currentCursor = null;
            
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            
            if (LockWindow)
                if (!LockWindowAllowExtendedOperations || !(Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                    return;

            window.Cursor = getCursor(e.GetPosition(window));

            if (  currentCursor == Cursors.Arrow && e.LeftButton == MouseButtonState.Pressed )
            {
                Point cur = UITool.realPixelsToWpf(Window.GetWindow(window), window.PointToScreen(Mouse.GetPosition(window)));

                if (cur != pos)
                {
                    // Example: orgLeft 100, pos.X 200 and cur.X 150 give newLeft 50. If cur.X were
                    // 50, newLeft would be -50 and is clamped to 0, so the window cannot pass the
                    // left or top edge.
                    double newLeft = orgLeft + cur.X - pos.X ;
                    double newTop = orgTop + cur.Y - pos.Y ;

                    if (newLeft < 0)
                    {
                        newLeft = 0;
                    }

                    if (newTop < 0)
                    {
                        newTop = 0;
                    }

                    window.Left = newLeft;
                    window.Top = newTop;


                    // The converted working-area width and height cap Left and Top at 10 below
                    // them. For example, a converted width of 1920 caps Left at 1910.
                    System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle).WorkingArea;
                    Point bottom = UITool.realPixelsToWpf(Window.GetWindow(window), new Point(workingArea.Width, workingArea.Height ));

                    if (window.Top > bottom.Y - 10)
                    {
                        window.Top = bottom.Y - 10;
                    }
                    if (window.Left > bottom.X - 10)
                    {
                        window.Left = bottom.X - 10;
                    }

                }

            }

            // width sizing
            if( currentCursor == Cursors.SizeWE ||  currentCursor == Cursors.SizeNWSE)
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // SizeNWSE passes both this check and the height check below, so dragging the
                // corner changes width and height together.
                Point mousePos = Mouse.GetPosition(window);
                if (mousePos != pos)
                {
                    // Example: orgWidth 400, pos.X 398 and a mouse X of 450 give 452. A result not
                    // above MinWidth is dropped, and the previous width stays.
                    double newWidth = orgWidth + mousePos.X - pos.X;   
                    if( newWidth > window.MinWidth )
                    window.Width = newWidth;   
                }

            }

            // height sizing
            if (currentCursor == Cursors.SizeNS || currentCursor == Cursors.SizeNWSE)
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = Mouse.GetPosition(window);
                if (mousePos != pos)
                {
                    // Same rule vertically: the height follows the pointer's Y offset from the
                    // press point and is applied only when it exceeds MinHeight.
                    double newHeight = orgHeight + mousePos.Y - pos.Y; 
					if( newHeight > window.MinHeight )
                    window.Height = newHeight;
                }
            }

            

        }

        /// <summary>
        /// Regions are checked in order: the bottom-right 5-unit corner, then the bottom strip,
        /// then the right strip below the 50-unit header. The header's right edge therefore keeps
        /// Arrow and starts moves rather than resizes. Example: in a 400x300 window, (398, 298)
        /// gives SizeNWSE and (398, 30) gives Arrow.
        /// </summary>
        private Cursor getCursor(Point pos )
        {
            Cursor cursor = null;

            if (pos.Y > window.Height - BORDER_WIDTH && pos.X > window.Width - BORDER_WIDTH)
            {
                cursor = Cursors.SizeNWSE;
            }
            else if (pos.Y > window.Height - BORDER_WIDTH  )
            {
                cursor = Cursors.SizeNS;
            }
            else if (pos.Y > HEADER_HEIGHT && pos.X > window.Width - BORDER_WIDTH)
            {
                cursor = Cursors.SizeWE;
            }
            else
            {
                {
                    cursor = Cursors.Arrow;
                }

            }

            return cursor;
        }

        /// <summary>
        /// Lock, the window's position and size can not be changed by arrow-dragging
        /// </summary>
        public bool LockWindow
        {
            get
            {
                return lockWindow;
            }
            set
            {
                // Locking saves the current geometry and disables further stores, while unlocking
                // only re-enables storing.
                lockWindow = value;
                if (PositionSaver != null)
                {
                    if (lockWindow)
                    {
                        PositionSaver.storePosition();
                        PositionSaver.storeSize();
                    }
                    PositionSaver.DisableStore = lockWindow;
                }
            }
        }

        /// <summary>
        /// if true, position and size could be changed only with alt + key pressed
        /// </summary>
        public bool LockWindowAllowExtendedOperations { get; set; }

        /// <summary>
        /// Object to save Frame position
        /// </summary>
        public FramePositionSaver PositionSaver { get; set; }
    }
}
