/*
 * Asks the user for a whole number through a NumberBox control. Value, Unit, MinValue and MaxValue
 * pass straight through to that control, so the window keeps no number state of its own. The
 * caller sets the labels and limits, shows the window, and then reads WasOK and Value. The first
 * activation scales the window by the manager's SCALE and centres it over its owner, 150 units below the
 * owner's top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalsaLia;
using TalsaLia.util;

namespace TalsaLia.dialog
{
	/// <summary>
	/// Interaction logic for NumberInputWindow.xaml
	/// </summary>
	public partial class NumberInputWindow : Window
	{
		public NumberInputWindow()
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

            // RenderTransform leaves the layout size unchanged, so the window is enlarged to
            // match; at SCALE 2 a 300-high layout becomes 600.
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
                // Dividing by the display scaling converts owner screen pixels to window units.
                // For example, with scaling 1.25 an owner at 500 px gives 400; an 800-wide owner
                // and a 300-wide window then give Left 400 + 400 − 150 = 650.
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
			this.Activated -= new EventHandler(this.OnActivated);
		}				
		
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Both keys close the window and leave WasOK false.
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
        
        public int Value 
        {
            // Check WasOK first, because Value still returns whatever the control holds after
            // Cancel or Escape.
            get { return this.number.getValue(); }
            set { this.number.setValue(value); }
        }        
        
        public string Unit 
        {
            get { return this.number.Unit; }
            set { this.number.Unit = value; }
        }      
        
        public int MinValue 
        {
            get { return this.number.MinValue; }
            set { this.number.MinValue = value; }
        }          
        public int MaxValue 
        {
            get { return this.number.MaxValue; }
            set { this.number.MaxValue = value; }
        }              
        
        public bool WasOK { get; set; }          
	}
}
