/*
 * Asks the user to pick one option from radio buttons built at run time. The caller sets Header
 * and Text, then calls addSelection and addSpacer in display order and may call setSelection.
 * After showing the window it reads WasOK and getSelection. Every control is appended to
 * selectionList after the existing content label, so the text always sits above the options.
 * The first activation scales the window by the manager's SCALE and centres it over its owner, 150 units
 * below the owner's top.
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
	/// Interaction logic for RadioSelectionInputWindow.xaml
	/// </summary>
	public partial class RadioSelectionInputWindow : Window
	{
		public RadioSelectionInputWindow()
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

            // RenderTransform scales only the drawing and not the layout size, so the window is
            // enlarged by the same factor; at SCALE 1.5 a 400-wide layout becomes 600.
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
                // Screen pixels are divided by the display scaling to get window units. For
                // example, an owner at 300 px with scaling 1.5 gives 200; adding half of a
                // 1000-wide owner and subtracting half of a 600-wide window gives Left 400.
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
			this.Activated -= new EventHandler(this.OnActivated);
		}				

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Both keys close the window without setting WasOK, so the caller sees false either
            // way.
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
		
        public string Header 
        {
            get { return this.header.Content.ToString(); }
            set { this.header.Content = value; }
        }   
        
        public string Text 
        {
            get { return this.content.Content.ToString(); }
            set { this.content.Content = value; }
        }        
        
        public void addSpacer(int space=10)
        { 
            // An empty Grid of the given height serves as vertical space; the selection loops skip
            // it because it is not a RadioButton.
            Grid sp = new Grid();
            sp.Height = space;
            this.selectionList.Children.Add(sp);            
        }
        
        public void addSelection(string key, string text, bool ischecked = false)
        {
            // All buttons share selectionList as their parent and have no GroupName, so WPF groups
            // them and checking one unchecks the others.
            RadioButton rb = new RadioButton();
            rb.FontSize = this.content.FontSize;
            rb.Margin = new Thickness(35,0,0,5);
            rb.Padding = new System.Windows.Thickness(7,-4,0,0);            
            rb.Tag = key;
            rb.Content = text;   
            rb.IsChecked = ischecked;
            
            this.selectionList.Children.Add(rb);
        }        
        
        public string getSelection()
        {
            // Returns the Tag of the checked button, or an empty string when no button is checked.
            string selection = "";
             foreach (UIElement cg in this.selectionList.Children)
            {
                if (cg is RadioButton)
                {
                    RadioButton c = (RadioButton)cg;
                    if (c.IsChecked.Value) { selection = c.Tag.ToString();}
                }
            }        	
        	
            return selection; 
        }  
		
		public void setSelection(string key)
		{
		 // Only the first button with a matching key is checked, and an unknown key leaves the
		 // current choice unchanged.
		 foreach (UIElement cg in this.selectionList.Children)
            {
                if (cg is RadioButton)
                {
                    RadioButton c = (RadioButton)cg;
                    if (key == c.Tag.ToString()) { c.IsChecked = true; return; }
                }
            }        	
		}        
        
        public bool WasOK { get; set; }        
	}
}
