/*
 * Asks the user for one line of free text in a TextBox. The caller sets Header, sets Content for
 * the message and Text for the field label, and may preset Value. After showing the window, it
 * checks WasOK before using Value. The first activation scales the window by the manager's SCALE and centres
 * it over its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TalsaLia;
using TalsaLia.util;


namespace TalsaLia.dialog
{
	/// <summary>
	/// Interaction logic for StringInputWindow.xaml
	/// </summary>
	public partial class StringInputWindow : Window
	{
		public StringInputWindow()
		{
			this.InitializeComponent();
            this.Resources.MergedDictionaries.Add(VALLATECControlManager.RESOURCES);	
            this.WasOK = false;
            this.Activated += new EventHandler (this.OnActivated);
            this.KeyDown += new KeyEventHandler (this.OnKeyDown);
            new NoBorderWindowResizeHandler (this, this.header);			
		}
		
		private void OnActivated(object sender, EventArgs e)
		{
            ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE);                          

            // Only the drawing is scaled, so the window size is multiplied by the same factor to
            // fit it.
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
                // The owner's screen position is divided by the display scaling, and the window is
                // then centred on the owner's width.
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
			this.Activated -= new EventHandler(this.OnActivated);
		}				
		
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return while typing in the single-line box also reaches this handler and
            // closes the window with WasOK false.
            if (e.Key == Key.Return || e.Key == Key.Escape )
            {
                this.Close();
            }
        }		

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.WasOK = true;
            this.Close();
        }        
        
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.WasOK = false;
            this.Close();
        }   
        
        public string Content 
        {
            get { return this.content.Content.ToString(); }
            set { this.content.Content = value; }
        }        
        
        public string Header 
        {
            get { return this.header.Content.ToString(); }
            set { this.header.Content = value; }
        }   
        
        public string Text 
        {
            get { return this.key.Content.ToString(); }
            set { this.key.Content = value; }
        }   	
        
        public string Value 
        {
            // this.value is the TextBox field and the bare value is the setter argument; the
            // getter returns the text as typed, or an empty string if nothing was entered.
            get { return this.value.Text; }
            set { this.value.Text = value; }
        }        
        
        public bool WasOK { get; set; }          
	}
}
