/*
 * Shows a strip of 50x50 icon tiles in a WrapPanel, each tile tagged with an Item record that
 * every mouse and drag handler reads back. Hovering highlights a tile and makes OnRender draw its
 * name beside it. Leaving puts the highlight back on the selected tile. A left release selects and
 * raises SelectionChanged, and a right release raises SpecialSelection. Pressing on a tile that
 * has a drag group and moving past the system drag distance starts a drag, and a drop on a tile of
 * the same group raises Drag. The selected id, the highlighted id, the drag start point and the
 * drag flag are shared across these handlers.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace TalsaLia.component
{
	/// <summary>
	/// Toolbar, eine Leiste, die mehrere Oberflächenelemente enthalten kann,
	/// welche Elemente unter Verwendung von Icons dargestellt werden.
	/// Die Ausrichtung erfolgt automatisch zur oberen Kante des zugewiesenen Bereiches
	/// Ein Element muss bei der Toolbar 50x50 Pixel haben, größere Elemente werden angeschnitten.
	/// </summary>
	public class Toolbar : WrapPanel
	{
		/// <summary>
		/// Raised after selectedID has been updated, both on a left release and at the start of a
		/// drag.
		/// </summary>
		public event EventHandler<SelectionEventArgs> SelectionChanged;
		/// <summary>
		/// Raised on a right release; the selection stays as it is.
		/// </summary>
		public event EventHandler<SelectionEventArgs> SpecialSelection;
		/// <summary>
		/// Carries the dragData of both tiles; the selection is not changed by a drop.
		/// </summary>
		public event EventHandler<DragEventArgs> Drag;
		
		/// <summary>
		/// Side of each square tile and height of the toolbar.
		/// </summary>
		private static int IMAGE_HEIGHT = 50;
		
		Brush bgBrush = new SolidColorBrush(Color.FromRgb(0xc0,0xc0,0xc0)); 
		Brush bgBrushSelected = new SolidColorBrush(Color.FromRgb(0xff,0xff,0xff)); 
		Item selectedItem = null;
		/// <summary>
		/// The clicked tile's id; highlighted below is the tile the pointer shows, which falls back
		/// to this one on leave.
		/// </summary>
		string selected = "";
		string highlighted = "";
		/// <summary>
		/// Holds tiles only, in the order they were added, without separators. With duplicate ids,
		/// setVisible and setImage act on the first match and selectedID on the last.
		/// </summary>
		List<ClippingBorder> items = new List<ClippingBorder>();
		/// <summary>
		/// Set on a left press over a tile with a drag group, in window coordinates, and cleared on
		/// release, on drop and after a drag.
		/// </summary>
		Point? dragStartPoint = null;
		/// <summary>
		/// True while DoDragDrop blocks, so that onMouseLeave does not move the highlight during a
		/// drag.
		/// </summary>
		bool dragAndDropActive = false;
		
		class Item {
			public string id;
			public object data;
			public string name;
			public string dragGroup;
			public object dragData;
		}
		
		/// <summary>
		/// Positions are in screen coordinates divided by the display scaling; see
		/// fireSelectionEvent.
		/// </summary>
		public class SelectionEventArgs : EventArgs {
			public string selectionID;
			public object selectionData;
			public int clickX;
			public int clickY;
			public int itemX;
			public int itemY;
			public int itemWidth;
			public int itemHeight;
		}
		
		public class DragEventArgs : EventArgs {
			public string dragGroup;
			public string sourceID;
			public object sourceData;
			public string targetID;
			public object targetData;
		}
		
		public Toolbar() {
			Height=IMAGE_HEIGHT;
		}
		
		/// <summary>
		/// Zeichenfunktion für das grafische Element. Im Wesentlich werden der selektierte
		/// Bereich und die Kommentare gezeichnet. Also gefärbte Flächen und Texte
		/// </summary>
		/// <param name="drawingContext">Zeichenkontext</param>
		protected override void OnRender(DrawingContext drawingContext) {
			// Hintergrund zeichnen
			drawingContext.DrawRectangle(bgBrush, null, new Rect(0, 0, Width, IMAGE_HEIGHT));
			
			// den aktuellen Blockbereich finden
			ClippingBorder hlCB = null;
			Item hlItem = null;
			
			// Takes the first tile whose id matches the highlighted id.
			for ( int i=0; i<items.Count; i++ ) {
				ClippingBorder elem = items[i];
				Item item = (Item) elem.Tag;
				if ( item.id==highlighted ) {
					hlItem = item;
					hlCB = elem;
					break;
				}
			}
			if ( hlCB!=null ) {
				string commentText = hlItem.name;
				// The name shows only while the pointer is over the toolbar; an empty text is
				// still drawn.
				if ( !IsMouseOver ) {
					commentText = "";
				}
				// Top-left corner of the tile in toolbar coordinates.
				Point pos = hlCB.TransformToAncestor(this).Transform(new Point(0,0));
				FormattedText ft = new FormattedText(commentText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 15, Brushes.Black);
				// The text starts 10 units right of the tile and ends 2 units above its bottom; a
				// tile at x 100 with width 50 puts the text at x 160.
				drawingContext.DrawText(ft, new Point( pos.X+hlCB.Width+10, pos.Y+hlCB.Height-ft.Height-2 ) );	
			}
		}
		
		/// <summary>
		/// Fügt ein neues Toolbar-Element der Toolbar hinzu.
		/// Hinweis: Ein Toolbar-Element, welches im aktiven Zustand ist, wird automatisch als selektiert betrachtet,
		/// auch wenn es noch nicht unbedingt angeklickt wurde.
		/// </summary>
		/// <param name="id">eindeutige ID des Toolbar-Elements</param>
		/// <param name="image">Bild des Toolbar-Elements</param>
		/// <param name="data">Zusätzliche Userdaten</param>
		/// <param name="dragGroup">Zuordnung des Toolbar-Elements zu einer Drag-Gruppe, falls Drag and Drop eingeschaltet werden soll</param>
		/// <param name="dragData">Zusätzliche Userdaten für Drag-Operation</param>
		public void add(string id, string name, ImageSource image, object data=null, string dragGroup="", object dragData=null) {
			ClippingBorder border = new ClippingBorder();
			border.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			border.BorderThickness = new Thickness(0);
			border.BorderBrush = bgBrush;
			// Content larger than the tile is cut at its edges.
			border.ClipToBounds = true;
			border.Height = IMAGE_HEIGHT;
			border.Width = IMAGE_HEIGHT;

			Image icon = new Image();
			icon.HorizontalAlignment = HorizontalAlignment.Stretch;
			icon.VerticalAlignment = VerticalAlignment.Stretch;
			// The image fills the whole tile while keeping its aspect ratio, so the overflow is
			// cropped.
			icon.Stretch = Stretch.UniformToFill;
			icon.SnapsToDevicePixels = true;
			icon.ClipToBounds = true;
			RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
			icon.Source = image;
			border.Child = icon;

			Item item = new Item();
			item.id = id;
			item.name = name;
			item.data = data;
			item.dragGroup = dragGroup;
			item.dragData = dragData;
			
			// Every handler gets back to the Item through this Tag.
			border.Tag = item;
			border.MouseEnter += onMouseEnter;
			border.MouseLeave += onMouseLeave;
			border.MouseDown += onMouseDown;
			border.MouseUp += onMouseUp;
			border.MouseMove += onMouseMove;
			
			// Only tiles with a group accept drops, and only they set dragStartPoint on a press,
			// so a tile without a group can neither be dragged nor dropped on.
			if ( dragGroup!="" ) {
				border.AllowDrop = true;
				border.DragEnter += OnDragEnterOver;
				border.DragOver += OnDragEnterOver;
				border.Drop += OnDrop;
			}
			
			items.Add(border);
			
			// The first tile added becomes the selection without a click, but it is not
			// highlighted until highlight runs.
			if ( selectedItem==null ) {
				selectedItem = item;
				selected = item.id;
			}
			
			// Children also holds separators, so a tile's index here can differ from its index in
			// items.
			Children.Add(border);
		}
		
		/// <summary>
		/// Fügt am Ende der Toolbar einen Trenner ein
		/// </summary>
		public void addSeparator() {
			// The count includes earlier separators, so the separator lands at the very end.
			insertSeparator(Children.Count);
		}
		
		/// <summary>
		/// Fügt einen Toolbar-Trenner an der angegebenen Position in die Toolbar ein
		/// </summary>
		/// <param name="position">Position des Toolbar-Trenners</param>
		public void insertSeparator(int position) {
			StackPanel p = new StackPanel();
			p.Background = bgBrush;
			p.Width = 2;
			p.Height = IMAGE_HEIGHT;
			p.Orientation = Orientation.Vertical;
			p.VerticalAlignment = VerticalAlignment.Top;
			// The separator carries the last tile's Item, but it is not added to items, so lookups
			// by id never reach it.
			if ( items.Count>0 ) {
				p.Tag = items[items.Count-1].Tag;
			}

			Grid g = new Grid();
			g.Background = new SolidColorBrush(Color.FromRgb(0xe0,0xe0,0xe0));
			g.Width = 2;
			g.Height = IMAGE_HEIGHT/2;
			g.VerticalAlignment = VerticalAlignment.Center;
			// The inner bar is half a tile high, and its top margin (50 - 25) / 2 = 12.5 centres
			// it.
			g.Margin = new Thickness(0,(IMAGE_HEIGHT-g.Height)/2,0,0);
			p.Children.Add(g);

			// Position counts every child, separators included; a position beyond Children.Count
			// throws ArgumentOutOfRangeException.
			Children.Insert(position, p);
		}
		
		/// <summary>
		/// Setzt die Sichtbarkeit des Toolbar-Elements mit der angegebenen ID
		/// </summary>
		/// <param name="id">Toolbar-Element-ID</param>
		/// <param name="visible">Sichtbarkeit</param>
		public void setVisible(string id, bool visible) {
			for ( int i=0; i<items.Count; i++ ) {
				ClippingBorder border = items[i];
				Item item = (Item) border.Tag;
				if ( item.id==id ) {
					// Collapsed frees the tile's space in the WrapPanel; an unknown id changes
					// nothing.
					border.Visibility = visible? Visibility.Visible : Visibility.Collapsed;
					return;
				}
			}
		}
		
		/// <summary>
		/// Setzt das Bild für das Toolbar-Element mit der angegebenen ID
		/// </summary>
		/// <param name="id">Toolbar-Element-ID</param>
		/// <param name="image">Bild</param>
		public void setImage(string id, ImageSource image) {
			for ( int i=0; i<items.Count; i++ ) {
				ClippingBorder clippingBorder = items[i];
				Item item = (Item) clippingBorder.Tag;
				if ( item.id==id ) {
					Image icon = clippingBorder.Child as Image;
					icon.Source = image;
					return;
				}
			}
		}
		
		/// <summary>
		/// gibt die ID des selektierten Toolbar-Elements zurück
		/// </summary>
		public string selectedID {
			// An unknown id is ignored. A known id also moves the highlight to that tile.
			set {
				Item item = null;
				for ( int i=0; i<items.Count; i++ ) {
					Item toolItem = (Item) items[i].Tag;
					if ( toolItem.id==value ) {
						item = toolItem;
					}
				}
				if ( item!=null ) {
					selectedItem = item;
					selected = value;
					highlight(selected);
				}
			}
			get {
				return selected;
			}
		}
		
		/// <summary>
		/// gibt den Namen des selektierten Toolbar-Elements zurück
		/// </summary>
		public string selectedName {
			get {
				return selectedItem.name;
			}
		}
		
		/// <summary>
		/// gibt die Zusatzdaten des selektierten Toolbar-Elements zurück
		/// </summary>
		public object selectedData {
			get {
				return selectedItem.data;
			}
		}

		void onMouseDown(object sender, MouseButtonEventArgs e) {
			Item item = (Item) getClippingBorder(sender).Tag;
			if ( e.ChangedButton==MouseButton.Left ) {
				// Capture sends the release and the moves to this tile even when the pointer
				// leaves it.
				Mouse.Capture((IInputElement)sender);
				if ( item.dragGroup!="" ) {
					dragStartPoint = e.GetPosition(null);
				}
			}
		}
		
		void onMouseUp(object sender, MouseButtonEventArgs e) {
			// With the capture held, a release anywhere over the toolbar acts on the pressed tile,
			// while a release outside the toolbar selects nothing.
			if ( IsMouseOver ) {
				ClippingBorder clippingBorder = getClippingBorder(sender);
				Item item = (Item) clippingBorder.Tag;
				if ( e.ChangedButton==MouseButton.Left ) {
					selectedID = item.id;
					fireSelectionEvent(SelectionChanged, item.id, item.data, clippingBorder, e.GetPosition(clippingBorder) );
				} else if ( e.ChangedButton==MouseButton.Right ) {
					fireSelectionEvent(SpecialSelection, item.id, item.data, clippingBorder, e.GetPosition(clippingBorder) );
				}
			} 
			// Capture and the drag start are released in every case.
			Mouse.Capture(null);
			dragStartPoint = null;
		}
		
		void onMouseMove(object sender, MouseEventArgs e) {
			if ( dragStartPoint.HasValue ) {
				Point pos = e.GetPosition(null);
				Vector diff = dragStartPoint.Value - pos;
				// A drag starts only once the pointer has moved past the system minimum in either
				// axis with the left button still down. The tile is selected and SelectionChanged
				// is raised first.
				if ( e.LeftButton==MouseButtonState.Pressed && 
					(Math.Abs(diff.X)>SystemParameters.MinimumHorizontalDragDistance ||
					 Math.Abs(diff.Y)>SystemParameters.MinimumVerticalDragDistance) ) {
					ClippingBorder clippingBorder = getClippingBorder(sender);
					Item item = (Item) clippingBorder.Tag;
					selectedID = item.id;
					fireSelectionEvent(SelectionChanged, item.id, item.data, clippingBorder, e.GetPosition(clippingBorder));
					dragAndDropActive = true;
					
					// The Item object itself travels as the payload under the "TOOLBAR_ITEM"
					// format.
					DataObject dd = new DataObject("TOOLBAR_ITEM",item);
					// DoDragDrop blocks until the drop ends, so the resets below run after it.
					DragDrop.DoDragDrop(sender as DependencyObject, dd, DragDropEffects.Copy);

					dragStartPoint = null;
					dragAndDropActive = false;
				}
			}
		}
		
		void onMouseEnter(object sender, MouseEventArgs e) {
			Item item = (Item) getClippingBorder(sender).Tag;
			highlight(item.id);
		}
		
		void onMouseLeave(object sender, MouseEventArgs e) {
			if ( !dragAndDropActive ) {
				// Puts the highlight back on the selected tile; the InvalidateVisual call below
				// also redraws so the name goes away.
				selectedID = selected;
			}
			InvalidateVisual();
		}
		
		void OnDragEnterOver(object sender, System.Windows.DragEventArgs e) {
			// Data in any other format is refused.
			bool badSource = ( !e.Data.GetDataPresent("TOOLBAR_ITEM") || sender==e.Source );
			
			if ( badSource ) {
				e.Effects = DragDropEffects.None;
				return;
			}
			
			Item item = (Item) getClippingBorder(sender).Tag;
			Item dragElement = (Item) e.Data.GetData("TOOLBAR_ITEM");
			// For a tile of the same group, Effects is left as it came in.
			if ( item.dragGroup!=dragElement.dragGroup ) {
				e.Effects = DragDropEffects.None;
			}
		}
		
		void OnDrop(object sender, System.Windows.DragEventArgs e) {
			// OnDrop checks only that the data is a toolbar item, not its group.
			if ( e.Data.GetDataPresent("TOOLBAR_ITEM") ) {
				Item dragItem = (Item) e.Data.GetData("TOOLBAR_ITEM");
				Item dropItem = (Item) getClippingBorder(sender).Tag;
				if ( Drag!=null ) {
					DragEventArgs dea = new DragEventArgs();
					dea.dragGroup = dragItem.dragGroup;
					dea.sourceID = dragItem.id;
					dea.sourceData = dragItem.dragData;
					dea.targetID = dropItem.id;
					dea.targetData = dropItem.dragData;
					Drag(this, dea);
				}
			}
			dragStartPoint = null;
		}
		
		/// <summary>
		/// InvalidateVisual makes OnRender draw the name for the new id. The matching tile gets a
		/// white background, a border on its sides and bottom with rounded bottom corners, and a
		/// size taken from the toolbar's Height; all other tiles return to plain 50x50.
		/// </summary>
		void highlight(string id) {
			highlighted = id;
			InvalidateVisual();
			for ( int i=0; i<items.Count; i++ ) {
				ClippingBorder item = items[i];
				
				if ( ((Item) item.Tag).id==id ) {
					item.Background = bgBrushSelected;
					item.Height = Height;
					item.Width = Height;
					item.BorderThickness = new Thickness(2,0,2,2);
					item.CornerRadius = new CornerRadius(0,0,20,20);
				} else {
					item.Background = bgBrush;
					item.Height = IMAGE_HEIGHT;
					item.Width = IMAGE_HEIGHT;
					item.BorderThickness = new Thickness(0);
					item.CornerRadius = new CornerRadius(0);
				}
			}
		}
		
		/// <summary>
		/// Returns null for any sender that is not a tile; these handlers are only attached to
		/// tiles.
		/// </summary>
		static ClippingBorder getClippingBorder(object element) {
			ClippingBorder border = null;
			if ( element is ClippingBorder ) {
				border = element as ClippingBorder;
			}
			return border;
		}
		
		void fireSelectionEvent(EventHandler<SelectionEventArgs> handler, string selectionID, object selectionData, UIElement itemSender, Point clickPos) {
			SelectionEventArgs sea =new SelectionEventArgs();
			sea.selectionID = selectionID;
			sea.selectionData = selectionData;
			
			Point ds = util.UITool.getDisplayScaling(itemSender);
			Point absPos = itemSender.PointToScreen(new Point(0,0));
			// PointToScreen gives the tile's corner on screen, and each axis is divided by the
			// factor from UITool.getDisplayScaling; a factor of 1.5 at x 300 gives itemX 200.
			sea.itemX = (int) (absPos.X/ds.X);
			sea.itemY = (int) (absPos.Y/ds.Y);
			// The reported size is always 50x50, even for a highlighted tile.
			sea.itemWidth = IMAGE_HEIGHT;
			sea.itemHeight = IMAGE_HEIGHT;
			// The click offset inside the tile is added without scaling.
			sea.clickX = (int) (sea.itemX + clickPos.X);
			sea.clickY = (int) (sea.itemY + clickPos.Y);

			if ( handler!=null ) {
				handler(this, sea);
			}
		}
	}
}
