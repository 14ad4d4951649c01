/*
 * Shows a read-only HTML message with a header and a single OK button. The constructor can fix the
 * HtmlLabel size and makes Return and Escape close the window. OnActivated is wired in the XAML;
 * it scales the window and centres it over its owner once, then unsubscribes itself. Callers set
 * Header and HTML before showing the window, and nothing is returned.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TalsaLia;
using TalsaLia.util;
using TheArtOfDev.HtmlRenderer.WPF;

namespace TalsaLia.dialog
{
	/// <summary>
	/// Interaction logic for HTMLWindow.xaml
	/// </summary>
	public partial class HTMLWindow : Window
	{
		public HTMLWindow(int width=0, int height=0)
		{
			this.InitializeComponent();
            new NoBorderWindowResizeHandler (this, header);
            
            // A zero width or height leaves the HtmlLabel sized by its content, and SizeToContent
            // makes the window follow that size.
            if (width != 0)
            {
            	this.htmlLabel.Width=width;
            }
            if (height != 0)
            {
            	this.htmlLabel.Height = height;
            }
            
            this.KeyDown += new KeyEventHandler (this.OnKeyDown);
		}		
		
		private void OnActivated(object sender, EventArgs e)
		{
            ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE);                          

            this.windowBorder.RenderTransform = scaleTransform;
            this.Width = this.ActualWidth * VALLATECControlManager.SCALE;
        	this.Height = this.ActualHeight * VALLATECControlManager.SCALE;            
            this.UpdateLayout();			
			
			if(this.Owner != null)
			{
				// get display scaling	
				Point displayScaling = UITool.getDisplayScaling(this.Owner);
				
                // calculate position:
                // view relative position to screen position (divided by display scaling)
                // center (relative to owner) + owner position (scaled) - preview width/ scaled

                Point p = this.Owner.PointToScreen(new Point(0,0));
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			
            // Removing the handler means the scaling runs only on the first activation. Without
            // it, each refocus would multiply the size again: at scale 1.5, a 400-wide window
            // would become 600 and then 900.
            this.Activated -= new EventHandler(this.OnActivated);
		}		
		
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape )
            {
                this.Close();
            }
        }		

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }        
        
        public string Header 
        {
            // A header must have been set before this is read, because ToString is called on the
            // label's content.
            get { return this.header.Content.ToString(); }
            set { this.header.Content = value; }
        }         
        
		
		public string HTML 
		{
            set { this.htmlLabel.Text = value; }        	
        }
	}
}
