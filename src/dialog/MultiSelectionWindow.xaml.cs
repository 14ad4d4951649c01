/*
 * Lets the user tick any number of options and reports the state of each one. addSelection appends
 * CheckBoxes to selectionList after the content label, and addSpacer adds gaps between them. After
 * the modal run the caller checks WasOK and reads getSelectionResult, which maps each option's key
 * to whether it is ticked. On its first activation the window scales by the manager's SCALE and centres over
 * its owner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalsaLia;
using TalsaLia.util;

namespace TalsaLia.dialog
{
	/// <summary>
	/// Interaction logic for MultiSelectionWindow.xaml
	/// </summary>
	public partial class MultiSelectionWindow : Window
	{
		public MultiSelectionWindow()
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

            // The transform scales only the drawing, so the window size is multiplied by the same
            // factor to fit the enlarged border.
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
                // Owner screen pixels are divided by the display scaling, and the window is then
                // centred on the owner's width.
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
			this.Activated -= new EventHandler(this.OnActivated);
		}				

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape close the window without setting WasOK, so it stays false.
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
        
        public void addSpacer(int space = 10)
        {
            Grid sp = new Grid();
            sp.Height = space;
            this.selectionList.Children.Add(sp);
        }
        
        public void addSelection(string key, string text, bool ischecked = false)
        {
            CheckBox cb = new CheckBox();
            cb.FontSize = this.content.FontSize;
            cb.Margin = new Thickness(35,0,0,5);
            cb.Padding = new System.Windows.Thickness(7,-4,0,0);
            cb.Tag = key;
            cb.Content = text;   
            cb.IsChecked = ischecked;
            this.selectionList.Children.Add(cb);
        }        
        
        public Dictionary<string, bool> getSelectionResult()
        {
        	// Unticked boxes are included with false, so there is one entry per option; for
        	// example, keys a and b with only b ticked give a false and b true.
        	Dictionary<string, bool> result = new Dictionary<string, bool>();
        	
            foreach (UIElement cg in this.selectionList.Children)
            {
                if (cg is CheckBox)
                {
                    CheckBox c = (CheckBox)cg;
                    // Dictionary.Add throws ArgumentException on a repeated key, so keys passed to
                    // addSelection must be unique; a null key fails at ToString.
                    result.Add(c.Tag.ToString(), c.IsChecked.Value);
                }
            }
            
            return result;            
        }  
        
        public bool WasOK { get; set; }        
	}
}
