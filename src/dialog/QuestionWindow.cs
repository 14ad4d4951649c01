/*
 * Shows a borderless confirm-or-cancel dialog and records the answer in WasOK, which the caller
 * reads after the window closes. OK sets WasOK to true and Cancel sets it to false. Return and
 * Escape close the window without touching WasOK, so a keyboard close keeps the false set in the
 * constructor. Activation is hooked in code, not in XAML, and scales and centres the window the
 * same way MessageWindow does.
 */
namespace TalsaLia.dialog
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using TalsaLia.util;

    public partial class QuestionWindow : Window
    {
        public QuestionWindow()
        {
            this.InitializeComponent();

            // Merging the shared dictionary makes resource lookups in this window resolve from it.
            Resources.MergedDictionaries.Add(VALLATECControlManager.RESOURCES);
            // WasOK starts false, so any close that skips OnOKClick reads as not confirmed.
            this.WasOK = false;

            this.Activated += OnActivated;
            KeyDown += OnKeyDown;

            new NoBorderWindowResizeHandler(this, header);
        }

        void OnActivated(object sender, System.EventArgs e)
        {
            ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE, 0, 0);
            windowBorder.RenderTransform = scaleTransform;

            Width = ActualWidth * VALLATECControlManager.SCALE;
            Height = ActualHeight * VALLATECControlManager.SCALE;
            UpdateLayout();

            if (Owner != null)
            {
                Point screenScaling = UITool.getDisplayScaling(Owner);
                Point p = Owner.PointToScreen(new Point(0, 0));

                // Centred horizontally on the owner and placed 150 units below its top edge. The
                // owner's screen position is divided by getDisplayScaling to match the window's
                // units.
                Left = (p.X / screenScaling.X) + (Owner.ActualWidth / 2) - (ActualWidth / 2);
                Top = (p.Y / screenScaling.Y) + 150;
            }
            // Only the first activation scales and places the window; each later one would
            // multiply its size by SCALE again.
            this.Activated -= OnActivated;
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                Close();
            }
        }

        void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.WasOK = true;
            Close();
        }

        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            WasOK = false;
            Close();
        }

        public string Content
        {
            // Needs the label content to be set first, because the getter calls ToString on it.
            get { return content.Content.ToString(); }
            set { content.Content = value; }
        }

        public string Header
        {
            get { return header.Content.ToString(); }
            set { header.Content = value; }
        }

        public bool WasOK { get; set; }
    }
}
