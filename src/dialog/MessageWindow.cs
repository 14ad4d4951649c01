/*
 * Shows a borderless message dialog with a header, a body text, one of three icons and a single OK
 * button. The constructor builds the XAML tree, selects the info icon and hooks key and load
 * events. OnActivated is wired in the XAML; it scales the clipping border by
 * VALLATECControlManager.SCALE and places the window over its owner, once. OK, Return and Escape all
 * just close the window, so the caller gets no result back.
 */
namespace TalsaLia.dialog
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using TalsaLia.util;
    using TalsaLia.component;

    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Chooses which one of the three images stacked in the icon cell stays visible.
        /// </summary>
        public enum Icon { ERROR, WARNING, INFO }

        Icon _iconType;

        public MessageWindow()
        {
            this.InitializeComponent();
            // Built with this window and the header label, then not stored; whatever it does is
            // set up by its constructor.
            new NoBorderWindowResizeHandler(this, this.header);
            // Running the setter here collapses the error and warning images, so exactly one icon
            // shows from the start.
            this.IconType = Icon.INFO;
            KeyDown += OnKeyDown;
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focusing OK on load makes the window take keyboard input straight away, so Return
            // and Escape reach OnKeyDown.
            btnOk.Focus();
        }

        void OnActivated(object sender, System.EventArgs e)
        {
            ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE, 0, 0);
            windowBorder.RenderTransform = scaleTransform;

            // A render transform does not change layout size, so the window is resized to its
            // current laid-out size times SCALE.
            Width = ActualWidth * VALLATECControlManager.SCALE;
            Height = ActualHeight * VALLATECControlManager.SCALE;
            UpdateLayout();

            if (Owner != null)
            {
                Point screenScaling = UITool.getDisplayScaling(Owner);
                Point p = Owner.PointToScreen(new Point(0, 0));

                // Example: owner at screen x 200 with a scaling of 1.25 gives 160; with an owner
                // 800 wide and a dialog 300 wide, Left is 160 + 400 - 150 = 410.
                Left = (p.X / screenScaling.X) + (Owner.ActualWidth / 2) - (ActualWidth / 2);
                Top = (p.Y / screenScaling.Y) + 150;
            }
            // Only the first activation scales and places the window; each later one would
            // multiply its size by SCALE again.
            Activated -= OnActivated;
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
            Close();
        }

        public string Content
        {
            // Calls ToString on the label content, so it needs Content to have been set first.
            get { return content.Content.ToString(); }
            set { content.Content = value; }
        }

        public string Header
        {
            get { return header.Content.ToString(); }
            set { header.Content = value; }
        }

        public Icon IconType
        {
            get { return _iconType; }
            set
            {
                _iconType = value;

                iconError.Visibility = _iconType == Icon.ERROR ? Visibility.Visible : Visibility.Collapsed;
                iconWarning.Visibility = _iconType == Icon.WARNING ? Visibility.Visible : Visibility.Collapsed;
                iconInfo.Visibility = _iconType == Icon.INFO ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
