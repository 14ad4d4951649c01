/*
 * Shows a borderless coloured notice over an owner window and closes it three seconds after
 * construction. The flag constructor picks one of two fixed colours and passes it on to the colour
 * constructor. That constructor fills the border, scales the font, starts the timer and subscribes
 * to the owner's move and resize events. Those events rerun OnActivated, so the toast is re-centred
 * whenever the owner changes; it is scaled only the first time. Closing stops the timer and drops
 * the owner's events.
 */
namespace TalsaLia.dialog
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using TalsaLia.util;

    public partial class MessageToast : Window
    {
        public MessageToast(String toastText, Window owner, Boolean error = false)
            : this(toastText, owner, error ? Color.FromRgb(240, 40, 50) : Color.FromRgb(80, 160, 70))
        {
        }

        public MessageToast(String toastText, Window owner, Color background)
        {
            this.InitializeComponent();

            root.Background = new SolidColorBrush(background);

            this.text.Content = toastText;

            this.text.FontSize *= VALLATECControlManager.SCALE;

            // The timer starts here, not on Show, so the three seconds run from construction.
            DispatcherTimer timer = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 3),
            };
            timer.Tick += onTimerClose;
            timer.Start();

            this.Owner = owner;
            // owner must not be null, because it is dereferenced here.
            owner.LocationChanged += OnActivated;
            owner.SizeChanged += OnActivated;
            // However the toast closes, neither the timer nor the owner keeps it afterwards.
            this.Closed += (sender, e) =>
            {
                timer.Stop();
                owner.LocationChanged -= OnActivated;
                owner.SizeChanged -= OnActivated;
            };
        }

        void OnActivated(object sender, System.EventArgs e)
        {
            // Scaled once: a later call, from the owner's move or resize or a new activation, only
            // re-centres the toast, else its size would be multiplied by SCALE again.
            if (!(root.RenderTransform is ScaleTransform))
            {
                ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE, 0, 0);
                root.RenderTransform = scaleTransform;

                Width = ActualWidth * VALLATECControlManager.SCALE;
                Height = ActualHeight * VALLATECControlManager.SCALE;
                UpdateLayout();
            }

            if (Owner != null)
            {
                Point screenScaling = UITool.getDisplayScaling(Owner);
                Point p = Owner.PointToScreen(new Point(0, 0));

                Left = (p.X / screenScaling.X) + (Owner.ActualWidth / 2) - (ActualWidth / 2);
                Top = (p.Y / screenScaling.Y) + 150;
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread, as DispatcherTimer ticks do, so closing the window here
        /// is allowed.
        /// </summary>
        public void onTimerClose(object sender, EventArgs args)
        {
            this.Close();
        }
    }
}
