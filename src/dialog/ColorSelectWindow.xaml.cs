/*
 * Implements a color picker dialog: the chosen color lives in the red, green and blue value
 * controls, and callers read it with getColor once WasOk is true. Hovering over the picker
 * previews the pixel under the mouse in the color swatch only, leaving the picker restores the
 * swatch from the value controls, and a click, a palette rectangle or a typed value commits a
 * color through setColor. On its first activation the window scales itself by the shared SCALE
 * factor and centers horizontally over its owner.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace TalsaLia.dialog {
	/// <summary>
	/// Interaction logic for ColorSelectWindow.xaml
	/// </summary>
	public partial class ColorSelectWindow : Window {
		public ColorSelectWindow() : base() {
			InitializeComponent();
			new util.NoBorderWindowResizeHandler(this, header);
			// The shared dictionary is merged before the FindResource calls below so that their
			// tooltip keys resolve.
			Resources.MergedDictionaries.Add(VALLATECControlManager.RESOURCES);
			red.setToolTip(FindResource("COLORPICKER_COLOR_RED_TOOLTIP").ToString(), "", "");
			green.setToolTip(FindResource("COLORPICKER_COLOR_GREEN_TOOLTIP").ToString(), "", "");
			blue.setToolTip(FindResource("COLORPICKER_COLOR_BLUE_TOOLTIP").ToString(), "", "");
			red.ValueChange += OnTextColorChange;
			green.ValueChange += OnTextColorChange;
			blue.ValueChange += OnTextColorChange;
			picker.MouseMove += OnPickerMouseMove;
			picker.MouseLeave += OnPickerMouseLeave;
			picker.MouseDown += OnPickerMouseDown;
			KeyDown += OnKeyDown;
			// Stays false unless OnOKClick runs, so closing by Cancel, the keyboard or the window
			// frame reads as not confirmed.
			WasOk = false;
		}
		private void OnActivated(object sender, System.EventArgs e) {
			System.Windows.Media.ScaleTransform scale = new System.Windows.Media.ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE, 0, 0);
			windowBorder.RenderTransform = scale;
			// A RenderTransform does not change layout size, so the window itself is resized as
			// well: an ActualWidth of 400 with SCALE 1.25 becomes 500.
			Width = ActualWidth * VALLATECControlManager.SCALE;
			Height = ActualHeight * VALLATECControlManager.SCALE;
			UpdateLayout();
			if (Owner != null) {
				var ownerScale = util.UITool.getDisplayScaling(Owner);
				// PointToScreen returns device pixels, so the position is divided by the owner's
				// DPI scale to get WPF units: device x 300 at scale 1.5 gives 200, and adding half
				// the owner's width minus half this window's width centers it.
				System.Windows.Point windowPos = Owner.PointToScreen(new Point(0, 0));
				Left = windowPos.X / ownerScale.X + Owner.ActualWidth / 2 - ActualWidth / 2;
				Top = windowPos.Y / ownerScale.Y + 150;
			}
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
			Activated -= OnActivated;
		}
		private void OnPickerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			byte red = 0;
			byte green = 0;
			byte blue = 0;
			// Only a press inside the rendered picker area commits a color.
			if (getPixelColorUnderMouse(picker, out red, out green, out blue)) {
				setColor(red, green, blue);
			}
		}
		private void OnPickerMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			byte red = 0;
			byte green = 0;
			byte blue = 0;
			// Puts the committed color back into the swatch after hover previews.
			getColor(out red, out green, out blue);
			setColor(red, green, blue);
		}
		private void OnPickerMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			byte red = 0;
			byte green = 0;
			byte blue = 0;
			if (getPixelColorUnderMouse(picker, out red, out green, out blue)) {
				// Preview only; the value controls keep the committed color.
				color.Fill = new SolidColorBrush(Color.FromRgb(red, green, blue));
			}
		}

		private bool getPixelColorUnderMouse(FrameworkElement element, out byte red, out byte green, out byte blue) {
			red = 0;
			green = 0;
			blue = 0;

			Point mPos = Mouse.GetPosition(element);
			// Each call re-renders the whole element at 96 DPI, so mouse positions in WPF units
			// map one to one onto bitmap pixels; sizes are truncated, e.g. 200.7 becomes 200.
			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Default);
			renderTargetBitmap.Render(element);
			// A position past the right or bottom edge returns false with all channels left at 0.
			if (mPos.X < renderTargetBitmap.PixelWidth && mPos.Y < renderTargetBitmap.PixelHeight) {
				var cb = new CroppedBitmap(renderTargetBitmap, new Int32Rect((int)mPos.X, (int)mPos.Y, 1, 1));
				byte[] pixels = new byte[4];
				cb.CopyPixels(pixels, 4, 0);
				// The rendered pixel's bytes come in blue, green, red, alpha order, hence the
				// reversed indexes.
				red = pixels[2];
				green = pixels[1];
				blue = pixels[0];
				return true;
			}
			return false;
		}

		private void OnTextColorChange(object sender, System.EventArgs e) {
			setColor((byte)red.getValue(), (byte)green.getValue(), (byte)blue.getValue());
		}
		private void OnPaletteColorClick(object sender, MouseButtonEventArgs e) {
			// The clicked element must be a Rectangle whose Fill is a SolidColorBrush, or the
			// casts throw.
			SolidColorBrush scb = (SolidColorBrush)((Rectangle)sender).Fill;
			setColor(scb.Color.R, scb.Color.G, scb.Color.B);
		}
		private void OnOKClick(object sender, RoutedEventArgs e) {
			// Set before Close so the caller sees it as soon as the dialog returns.
			WasOk = true;
			Close();
		}
		private void OnCancelClick(object sender, RoutedEventArgs e) {
			Close();
		}
		private void OnKeyDown(object sender, KeyEventArgs e) {
			// Return and Escape both close the window; only OnOKClick sets WasOk.
			if (e.Key == Key.Return || e.Key == Key.Escape)
				Close();
		}

		public void setColor(byte red, byte green, byte blue) {
			this.red.setValue(red);
			this.green.setValue(green);
			this.blue.setValue(blue);
			// Parameters shadow the controls of the same names, which is why the controls are
			// reached through this.
			color.Fill = new SolidColorBrush(Color.FromRgb(red, green, blue));
		}
		public void getColor(out byte red, out byte green, out byte blue) {
			red = (byte)this.red.getValue();
			green = (byte)this.green.getValue();
			blue = (byte)this.blue.getValue();
		}

		/// <summary>
		/// Gets / Sets the contents of the Header.
		/// </summary>
		public string Header {
			set {
				header.Content = value;
			}
			get {
				return header.Content.ToString();
			}
		}

		/// <summary>
		/// Used to see what button got clicked to close the window.
		/// </summary>
		public bool WasOk { get; set; }
	}
}
