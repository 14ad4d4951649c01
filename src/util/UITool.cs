/*
 * Gathers static helpers for the UI: Win32 window-management imports with their flag and handle
 * enums, searches over the WPF visual and logical trees, DPI scaling helpers, conversions between
 * WPF and System.Drawing bitmaps, a GDI+ brightness and contrast adjustment, and loaders for
 * resources embedded in an assembly. Every resource loader builds its pack URI through
 * getResourceURI, and each overload without an assembly argument falls back to the lazily cached
 * AssemblyName. Tooltip sizes follow the shared SCALE factor.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;

namespace TalsaLia.util {
	[Serializable()]
	public class UITool {

		/// <summary>
		/// Win32 insert-after handles for SetWindowPos; they are passed as IntPtr values, e.g.
		/// (IntPtr)(int)HWND_TOPMOST.
		/// </summary>
		public enum SpecialWindowHandles : int {
			HWND_TOP = 0,
			HWND_BOTTOM = 1,
			HWND_TOPMOST = -1,
			HWND_NOTOPMOST = -2,
		}

		/// <summary>
		/// Win32 flag bits that are combined with bitwise or; DRAWFRAME and FRAMECHANGED share
		/// 0x0020, and NOOWNERZORDER and NOREPOSITION share 0x0200, as aliases.
		/// </summary>
		public enum SetWindowPosFlags : uint {
			SWP_ASYNCWINDOWPOS = 0x4000,
			SWP_DEFERERASE = 0x2000,
			SWP_DRAWFRAME = 0x0020,
			SWP_FRAMECHANGED = 0x0020,
			SWP_HIDEWINDOW = 0x0080,
			SWP_NOACTIVATE = 0x0010,
			SWP_NOCOPYBITS = 0x0100,
			SWP_NOMOVE = 0x0002,
			SWP_NOOWNERZORDER = 0x0200,
			SWP_NOREDRAW = 0x0008,
			SWP_NOREPOSITION = 0x0200,
			SWP_NOSENDCHANGING = 0x0400,
			SWP_NOSIZE = 0x0001,
			SWP_NOZORDER = 0x0004,
			SWP_SHOWWINDOW = 0x0040,
		}
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
		[DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
		public static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool BringWindowToTop(IntPtr hWnd);

		public enum GETWINDOW_CMD : uint {
			GW_HWNDFIRST = 0,
			GW_HWNDLAST = 1,
			GW_HWNDNEXT = 2,
			GW_HWNDPREV = 3,
			GW_OWNER = 4,
			GW_CHILD = 5,
			GW_ENABLEDPOPUP = 6
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetNextWindow(IntPtr hWnd, uint wCmd);

		private static string ASSEMBLYNAME;
		/// <summary>
		/// Computed on first read from the assembly that contains UITool; setting it redirects
		/// every default-assembly resource lookup, and setting null makes the next read compute it
		/// again.
		/// </summary>
		public static string AssemblyName {
			get {
				if (ASSEMBLYNAME == null) {
					ASSEMBLYNAME = Assembly.GetExecutingAssembly().GetName().Name;
				}
				return ASSEMBLYNAME;
			}
			set { ASSEMBLYNAME = value; }
		}

		public static bool isInDesigner {
			get {
				return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
			}
		}

		public static double map(double x, double in_min, double in_max, double out_min, double out_max) {
			// Linear rescale from one range to another: map(5, 0, 10, 0, 100) gives 50, and values
			// outside the input range extrapolate, so 15 gives 150.
			return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
		}
		public static int map(int x, int in_min, int in_max, int out_min, int out_max) {
			// Computes in double and truncates toward zero: map(1, 0, 3, 0, 10) gives 3.333 and
			// returns 3.
			return (int)map((double)x, (double)in_min, (double)in_max, (double)out_min, (double)out_max);
		}
		/// <summary>
		/// The alternate resource name with its {0} filled by the text between < and > in the
		/// communication name, or by "" when it has none.
		/// </summary>
		public static string formatAlternateName(string alternateName, string communicationName) {
			// The lazy pattern takes the first angle-bracket pair, so "a<b>c<d>" supplies "b".
			return string.Format(alternateName, System.Text.RegularExpressions.Regex.Match(communicationName, "<(.*?)>").Groups[1].Value);
		}
		public static ToolTip createTooltip(string text, string header="", string footer="", int maxWidth = 220) {
			ToolTip result = null;
			// Null or empty text yields a null tooltip, which leaves the element without one.
			if (text != null && text != "") {
				result = new ToolTip();
				StackPanel sp = new StackPanel();
				if (header != "") {
					// The trailing carriage return adds a blank line between the bold header and
					// the body.
					TextBlock headerTextBlock = new TextBlock(new Bold(new Run(header + "\r")));
					headerTextBlock.TextWrapping = TextWrapping.Wrap;
					// With SCALE 1 the font size is 14.4.
					headerTextBlock.FontSize = 12 * 1.2 * VALLATECControlManager.SCALE;
					sp.Children.Add(headerTextBlock);
				}
				TextBlock textBlock = new TextBlock(new Run(text));
				textBlock.TextWrapping = TextWrapping.Wrap;
				textBlock.FontSize = 12 * 1.2 * VALLATECControlManager.SCALE;
				sp.Margin = new Thickness(10);
				sp.Children.Add(textBlock);
				if (footer != "") {
					TextBlock footerTextBlock = new TextBlock(new Bold(new Run("\r" + footer)));
					footerTextBlock.TextWrapping = TextWrapping.Wrap;
					footerTextBlock.FontSize = 12 * 1.2 * VALLATECControlManager.SCALE;
					footerTextBlock.FontStyle = FontStyles.Italic;
					footerTextBlock.Foreground = new SolidColorBrush(Colors.Gray);
					sp.Children.Add(footerTextBlock);
				}
				Border border = new Border();
				border.BorderBrush = Brushes.Gray;
				border.Background = Brushes.White;
				border.BorderThickness = new Thickness(1);
				border.CornerRadius = new CornerRadius(9);
				border.Child = sp;
				result.Content = border;
				result.MaxWidth = maxWidth;
				// The ToolTip's own border and background are cleared so only the rounded white
				// Border shows.
				result.BorderBrush = null;
				result.Background = null;
			}
			return result;
		}
		public static T findParent<T>(DependencyObject child)
			where T : DependencyObject {
			//get parent item
			DependencyObject parentObject = VisualTreeHelper.GetParent(child);

			//we've reached the end of the tree
			if (parentObject == null) return null;

			//check if the parent matches the type we're looking for
			T parent = parentObject as T;
			if (parent != null) {
				return parent;
			} else {
				return findParent<T>(parentObject);
			}
		}
		public static IEnumerable<T> findLogicalChildren<T>(DependencyObject depObj) where T : DependencyObject {
			if (depObj != null) {
				// Depth-first pre-order and lazy: a match is yielded before its own descendants,
				// every DependencyObject child is searched further whether or not it matches, and
				// non-DependencyObject children such as plain strings are skipped.
				foreach (object d in LogicalTreeHelper.GetChildren(depObj)) {
					if (d is DependencyObject) {
						DependencyObject child = (DependencyObject)d;
						if (child is T) {
							yield return (T)child;
						}

						foreach (T childOfChild in findLogicalChildren<T>(child)) {
							yield return childOfChild;
						}
					}
				}
			}
		}
		public static T findLogicalChildrenWithTag<T>(DependencyObject depObj, string Tag) where T : DependencyObject {
			// Returns the first match in that pre-order whose Tag text equals the given string, or
			// null.
			foreach (T d in findLogicalChildren<T>(depObj)) {
				if (d is FrameworkElement) {
					FrameworkElement fe = d as FrameworkElement;
					if (fe.Tag != null && fe.Tag.ToString() == Tag) {
						return d;
					}
				}
			}
			return null;
		}

		public static IEnumerable<TalsaLia.component.data.DataComponent> findDataComponents(DependencyObject depObj) {
			List<TalsaLia.component.data.DataComponent> list = new List<TalsaLia.component.data.DataComponent>();
			// Unlike findLogicalChildren this walks the whole tree at once and returns a filled
			// list.
			foreach (var child in findLogicalChildren<DependencyObject>(depObj)) {
				if (child is TalsaLia.component.data.DataComponent) {
					list.Add((TalsaLia.component.data.DataComponent)child);
				}
			}
			return list;
		}

		public static Point getDisplayScaling(Visual visual) {
			double scaleFactor = 1.0;
			double scaleFactorY = 1.0;
			try {
				var source = PresentationSource.FromVisual(visual);
				if (source != null) {
					// M11 and M22 are the horizontal and vertical device scales, e.g. 1.5 at 144
					// DPI.
					scaleFactor = source.CompositionTarget.TransformToDevice.M11;
					scaleFactorY = source.CompositionTarget.TransformToDevice.M22;
				}
			} catch {
				// Use default scale factor of 1.0 because there is an exception
			}
			
			// Stays at 1.0 on each axis when the visual is not connected to a presentation source.
			return new Point(scaleFactor, scaleFactorY);
		}

		public static Point realPixelsToWpf(Window w, Point p) {
			// Divides device pixels by the display scale: at 1.5, (300, 150) becomes (200, 100);
			// the window must already have a presentation source.
			return PresentationSource.FromVisual(w).CompositionTarget.TransformFromDevice.Transform(p);
		}

		public static System.Drawing.Bitmap convertToBitmap(BitmapSource bitmapSource) {
			var width = bitmapSource.PixelWidth;
			var height = bitmapSource.PixelHeight;
			// Bytes per pixel are rounded up from bits, so a width of 100 at 32 bits per pixel
			// gives a stride of 400 and at 24 bits gives 300.
			var stride = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
			var ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(height * stride);
			bitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), ptr, height * stride, stride);
			// This Bitmap reads pixels from the unmanaged block instead of copying them, so the
			// result is a copy of it that owns its pixels, and the block is freed. The data is always
			// read as 32-bit premultiplied ARGB, so the source is expected to have that layout.
			var view = new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, ptr);
			var result = new System.Drawing.Bitmap(view);
			view.Dispose();
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
			return result;
		}

		public static BitmapImage convertToBitmapImage(Bitmap bitmap) {
			MemoryStream memory = new MemoryStream();
			// PNG keeps alpha; Position is reset so the decoder reads from the start.
			bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
			memory.Position = 0;
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			// The memory stream is not closed here and stays referenced by the image.
			bitmapImage.StreamSource = memory;
			bitmapImage.EndInit();
			return bitmapImage;
		}

		public static Bitmap changeColor(Bitmap originalImage, double brightness, double contrast, double gamma) {
			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height);
			// Same size and pixel format as the original, so DrawImage below overwrites every
			// pixel.
			System.Drawing.Bitmap adjustedImage = originalImage.Clone(rect, originalImage.PixelFormat);
			float gammaCorrection = 1.0f;
			// GDI+ color matrices work on channels scaled to 0..1, so brightness 1.2 with contrast
			// 1 adds 0.2, about 51 of 255, to each color channel, and brightness 1 adds nothing.
			float adjustedBrightness = (float)brightness - 1.0f;
			// matrix
			float[][] ptsArray ={ 
				new float[] { (float)contrast, 0, 0, 0, 0 }, // scale red
				new float[] { 0, (float)contrast, 0, 0, 0 }, // scale green
				new float[] { 0, 0, (float)contrast, 0, 0 }, // scale blue
				new float[] { 0, 0, 0, (float)gamma, 0 }, // scale alpha
				new float[] { adjustedBrightness, adjustedBrightness, adjustedBrightness, 0, 1}}; //translate
			// New ImageAttributes Class
			System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
			imageAttributes.ClearColorMatrix();
			imageAttributes.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix(ptsArray), System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
			// A gamma of 1.0 leaves the tones unchanged.
			imageAttributes.SetGamma(gammaCorrection, System.Drawing.Imaging.ColorAdjustType.Bitmap);


			Graphics g = Graphics.FromImage(adjustedImage);
			// The adjusted pixels replace the copy's instead of blending over them, so a lower alpha
			// and translucent pixels keep their adjustment.
			g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
			g.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, adjustedImage.Width, adjustedImage.Height),
				0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, imageAttributes);
			g.Flush();
			g.Dispose();
			imageAttributes.Dispose();

			return adjustedImage;
		}

		/// <summary>
		/// <para>
		/// Gets an image resource from this assembly.
		/// Needs to be in the git repository!
		/// https://stackoverflow.com/questions/596596/how-do-i-load-an-image-from-the-resources-folder-in-wpf
		/// </para>
		/// </summary>
		/// <param name="resourceName">the resources path + name, for example: resources/image/asd.png</param>
		public static ImageSource getImageResource(string assemblyName, string resourceName) {
			ImageSource bitmap = null;
			try {
				// Any failure, including a missing resource, is rethrown with the resource and
				// assembly names and the original exception inside.
				bitmap = BitmapFrame.Create(new StreamReader(Application.GetResourceStream(getResourceURI(assemblyName, resourceName)).Stream).BaseStream);
			} catch (Exception e) {
				throw new Exception("Error getting ImageResource (" + resourceName + ") from (" + assemblyName + ")", e);
			}
			return bitmap;
		}
		public static ImageSource getImageResource(object asmObject, string resourceName) {
			// Resolves the assembly from the object's runtime type, so a subclass in another
			// assembly looks there.
			return getImageResource(asmObject.GetType().Assembly.GetName().Name, resourceName);
		}
		public static ImageSource getImageResource(string resourceName) {
			return getImageResource(AssemblyName, resourceName);
		}

		/// <summary>
		/// Gets a bitmap resource from this assembly.
		/// Needs to be in the git repository!
		/// </summary>
		/// <param name="resourceName"> the resources path + name, for example: resources/image/asd.png</param>
		public static BitmapSource getBitmapResource(string assemblyName, string resourceName) {
			BitmapSource bitmap = null;
			try {
				bitmap = BitmapFrame.Create(new StreamReader(Application.GetResourceStream(getResourceURI(assemblyName, resourceName)).Stream).BaseStream);
			} catch (Exception e) {
				throw new Exception("Error getting BitmapResource (" + resourceName + ") from (" + assemblyName + ")", e);
			}
			return bitmap;
		}
		public static BitmapSource getBitmapResource(string resourceName) {
			return getBitmapResource(AssemblyName, resourceName);
		}
		public static BitmapSource getBitmapResource(object asmObject, string resourceName) {
			return getBitmapResource(asmObject.GetType().Assembly.GetName().Name, resourceName);
		}

		/// <summary>
		/// Gets a string resource from this assembly.
		/// Needs to be in the git repository!
		/// </summary>
		/// <param name="resourceName"> the resources path + name, for example: resources/image/asd.png</param>
		public static string getStringResource(string assemblyName, string resourceName) {
			string stringResource = "";
			try {
				// Closing the reader closes the resource stream too.
				using (StreamReader reader = new StreamReader(Application.GetResourceStream(getResourceURI(assemblyName, resourceName)).Stream)) {
					stringResource = reader.ReadToEnd();
				}
			} catch (Exception e) {
				throw new Exception("Error getting StringResource (" + resourceName + ") from (" + assemblyName + ")", e);
			}
			return stringResource;
		}
		public static string getStringResource(string resourceName) {
			return getStringResource(AssemblyName, resourceName);
		}
		public static string getStringResource(object asmObject, string resourceName) {
			return getStringResource(asmObject.GetType().Assembly.GetName().Name, resourceName);
		}

		/// <summary>
		/// Gets an URI to a resource from this assembly.
		/// Needs to be in the git repository!
		/// </summary>
		/// <param name="resourceName"> the resources path + name, for example: resources/image/asd.png</param>
		public static Uri getResourceURI(string assemblyName, string resourceName) {
			return new Uri("pack://application:,,,/" + assemblyName + ";component/" + resourceName, UriKind.RelativeOrAbsolute);
		}
		public static Uri getResourceURI(object asmObject, string resourceName) {
			return getResourceURI(asmObject.GetType().Assembly.GetName().Name, resourceName);
		}
		public static Uri getResourceURI(string resourceName) {
			return getResourceURI(AssemblyName, resourceName);
		}
	}
}
