/*
 * Asks the user to pick one entry from a drop-down list. addSelection wraps each key and its
 * display text in a SelectionItem and appends it to the ComboBox, and getSelection and
 * setSelection convert between the chosen item and its key. Content fills the message label and
 * Text fills the label beside the list. After showing the window, the caller reads WasOK and
 * getSelection. The first activation scales the window and centres it over its owner.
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
	/// Interaction logic for SelectionInputWindow.xaml
	/// </summary>
	public partial class SelectionInputWindow : Window
	{
		public SelectionInputWindow()
		{
			this.InitializeComponent();
            this.Resources.MergedDictionaries.Add(VALLATECControlManager.RESOURCES);	
            this.WasOK = false;
            this.Activated += new EventHandler (this.OnActivated);
            this.KeyDown += new KeyEventHandler (this.OnKeyDown);
            new NoBorderWindowResizeHandler (this, this.header);			
		}
		
		/// <summary>
		/// Pairs the key returned to callers with the text shown to the user. ToString returns the
		/// text because the ComboBox displays plain objects through ToString.
		/// </summary>
		class SelectionItem
		{
			public string key;
			public string text;
			
			public override string ToString()
			{
				return this.text;
			}
		}
		
		
		
		private void OnActivated(object sender, EventArgs e)
		{
            ScaleTransform scaleTransform = new ScaleTransform(VALLATECControlManager.SCALE, VALLATECControlManager.SCALE);                          

            // The drawing is scaled, and the window size is multiplied by the same factor to match
            // it.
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
                // Screen pixels become window units through the display scaling, and the window is
                // then centred on the owner.
                this.Left = p.X/displayScaling.X + this.Owner.ActualWidth/2 - this.ActualWidth/2;
                this.Top = p.Y/displayScaling.Y + 150;
			}				
			// Only the first activation scales and places the window; each later one would
			// multiply its size by SCALE again.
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
        
        public void addSelection(string key, string text, bool isselected = false)
        {
        	SelectionItem si = new SelectionItem();
        	si.key = key;
        	si.text = text;
        	this.value.Items.Add(si);
        	
        	// The first item added is selected at once, so the list shows an entry as soon as it
        	// has one. A later item with isselected takes the selection: adding a, then b with
        	// isselected, then c leaves b chosen.
        	if(this.value.Items.Count == 1)
        	{
        		this.value.SelectedIndex=0;
        	}
        	
        	if(isselected)
        	{
        		this.value.SelectedIndex = this.value.Items.Count - 1;
        	}
        }
        
        public string getSelection()
        {
        	// An empty string is returned when no item is selected, for example before any item
        	// has been added.
        	string selection = "";
        	if(this.value.SelectedItem is SelectionItem)
        	{
        		selection = ((SelectionItem)this.value.SelectedItem).key;
        	}
        	
        	return selection;
        }
        
        
        public void setSelection(string key)
        {
        	foreach (Object item in this.value.Items)
        	{
        		// Keys are compared with string equality; the first match wins, and an unknown key
        		// leaves the current selection unchanged.
        		if(item is SelectionItem && ((SelectionItem)item).key == key)
        		{
        			this.value.SelectedItem = item;
        			return;
        		}
        	}       		        	
        }
        

        public bool WasOK { get; set; }          
	}
}
