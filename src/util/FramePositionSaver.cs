using System;
using System.Windows;

namespace TalsaLia.util
{
    /// <summary>
    /// Keeps the position and size of a window and puts them back. It stores them by itself each
    /// time the window moves or is resized, unless DisableStore is set.
    /// </summary>
    public class FramePositionSaver
    {
        private Window window;
        private double left, top;
        private double width, height;

        public FramePositionSaver(Window window)
        {
            this.window = window;
            this.storePosition();
            this.storeSize();
            window.LocationChanged += new EventHandler(this.OnLocationChanged);
            window.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
        }

        /// <summary>
        /// While true, moving or resizing the window stores nothing, so the last snapshot stays.
        /// </summary>
        public bool DisableStore { get; set; }

        public void storePosition()
        {
            this.left = this.window.Left;
            this.top = this.window.Top;
        }

        public void storeSize()
        {
            this.width = this.window.Width;
            this.height = this.window.Height;
        }

        public void restorePosition()
        {
            this.window.Left = this.left;
            this.window.Top = this.top;
        }

        public void restoreSize()
        {
            this.window.Width = this.width;
            this.window.Height = this.height;
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            if (!this.DisableStore)
            {
                this.storePosition();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!this.DisableStore)
            {
                this.storeSize();
            }
        }
    }
}
