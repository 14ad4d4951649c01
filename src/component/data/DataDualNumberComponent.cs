using System;
using TalsaLia.component.data.provider;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace TalsaLia.component.data {
	/// <summary>
	/// Interaction logic for DataDualNumberComponent.xaml
	/// </summary>
	public partial class DataDualNumberComponent : UserControl, DataComponent {
		public static readonly DependencyProperty InputNameProperty =
			DependencyProperty.RegisterAttached("InputName", typeof(String), typeof(DataDualNumberComponent), new FrameworkPropertyMetadata("def",OnInputNameChanged));
		
		IDataProvider communicationProvider;
		string communicationName1;
		string communicationName2;
		string visibilityCondition = "";
		bool communicationValueAvailableRegistered;
		bool communicationValueChangeRegistered;

		DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();
		
		public DataDualNumberComponent() {
			InitializeComponent();
			
			ErrorIconVisible = Visibility.Hidden;
			
			value1.ValueChange += OnValueChange1;
			value2.ValueChange += OnValueChange2;
			value1.setToolTip(" ","","");
			value2.setToolTip(" ","","");
			AlternameResourceName = "";
			AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;
			communicationProvider = DataProvider.getProvider("default");
			Unloaded += OnUnloaded;
			Loaded += OnLoaded;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e) {
			// A setter may have attached a handler already, so each is removed before it is added and one subscription stays.
			if ( communicationValueAvailableRegistered ) {
				communicationProvider.ValueAvailable -= OnSystemConfiguration;
				communicationProvider.ValueAvailable += OnSystemConfiguration;
			}
			if ( communicationValueChangeRegistered ) {
				communicationProvider.ValueChange -= OnSystemConfiguration;
				communicationProvider.ValueChange += OnSystemConfiguration;
			}
			if ( AutoUpdateOnLoad ) {
				updateValue();
				AutoUpdateOnLoad = false;
			}
		}
		
		private void OnUnloaded(object sender, RoutedEventArgs e) {
			if ( communicationValueAvailableRegistered ) {
				communicationProvider.ValueAvailable -= OnSystemConfiguration;
			}
			if ( communicationValueChangeRegistered ) {
				communicationProvider.ValueChange -= OnSystemConfiguration;
			}
		}

		/// <summary>
		/// liefert den aktuellen Input-Text
		/// </summary>
		public string InputName {
			get { return inputName.Content.ToString(); }
			set { inputName.Content = value; }
		}
		
		/// <summary>
		/// wird bei Anderung von InputName* aufgerufen
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		static void OnInputNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
			((DataDualNumberComponent) source).InputName = (string) e.NewValue;
		}
		
		/// <summary>
		/// Name der aktiven Communication, legt die Kommunikation fest, die von dem Konfigurationswert Gebraucht wird
		/// </summary>
		public string CommunicationProviderName {
			get {
				string result = "default";
				if ( communicationProvider!=null ) {
					result = communicationProvider.getCommunicationProviderName();
				}
				return result;
			}
			set {
				// Set after the names, the new provider takes over: the old one's handlers are removed and the names are bound again.
				if ( communicationProvider!=null ) {
					OnUnloaded(this, null);
				}
				communicationProvider = DataProvider.getProvider(value);
				CommunicationName1 = communicationName1;
				CommunicationName2 = communicationName2;
			}				
		}

		public string CommunicationName { get; set; }
		
		/// <summary>
		/// Name des Kommunikations-Konfigurationswertes, der von der Eingabe geändert werden soll
		/// </summary>
		public string CommunicationName1 { 
			set { 
				communicationName1 = value;
				if ( communicationName1!=null && communicationName1!="" && communicationProvider!=null ) {
					value1.MinValue = (int)communicationProvider.getMinValue(communicationName1);
					value1.MaxValue = (int)communicationProvider.getMaxValue(communicationName1);
					communicationProvider.ValueAvailable -= OnSystemConfiguration;
					communicationProvider.ValueAvailable += OnSystemConfiguration;
					communicationValueAvailableRegistered = true;

					VisibilityCondition = visibilityCondition;		// zwingen neu zu berechnen
				}
			}
			get {
				return communicationName1;
			}
		}

		public string CommunicationName2 { 
			set { 
				communicationName2 = value;
				if ( communicationName2!=null && communicationName2!="" && communicationProvider!=null ) {
					value2.MinValue = (int)communicationProvider.getMinValue(communicationName2);
					value2.MaxValue = (int)communicationProvider.getMaxValue(communicationName2);
					communicationProvider.ValueAvailable -= OnSystemConfiguration;
					communicationProvider.ValueAvailable += OnSystemConfiguration;
					communicationValueAvailableRegistered = true;
					
					VisibilityCondition = visibilityCondition;		// zwingen neu zu berechnen
				}
			}
			get {
				return communicationName2;
			}
		}

		/// <summary>
		/// Sichtbarkeitsbedingung. Nur, wenn die Bedingung True ergibt wird das Element angezeigt
		/// </summary>
		public string VisibilityCondition {
			get {
				return visibilityCondition;
			}
			set {
				visibilityCondition = value;
				visibilityConditionCalculation.setCondition(value);
				
				if ( visibilityCondition!="" && communicationName1!=null && communicationName1!="" && communicationName2!=null && communicationName2!="" && communicationProvider!=null ) {
					registerValueChange();
				}
				
				setVisible(getVisibilityConditionResult());
			}
		}
		
		/// <summary>
		/// gibt die Sichtbarkeitsbedingung zurück
		/// </summary>
		public bool getVisibilityConditionResult() {
			return visibilityConditionCalculation.calculate(communicationProvider,true);
		}
		
		/// <summary>
		/// meldet, dass das Objekt getriggert wird, falls sich die Communication ändert
		/// </summary>
		public void registerValueChange() {
			communicationProvider.ValueChange -= OnSystemConfiguration;
			communicationProvider.ValueChange += OnSystemConfiguration;
			communicationValueChangeRegistered = true;
		}
		
		/// <summary>
		/// abmelden des Value-Change-Triggers
		/// </summary>
		public void unregisterValueChange() {
			communicationProvider.ValueChange -= OnSystemConfiguration;
			communicationValueChangeRegistered = false;
		}
		
		/// <summary>
		/// abmelden der Value-Available-Anzeige (findet statt wenn neue Werte geladen werden)
		/// </summary>
		public void unregisterValueAvailable() {
			communicationProvider.ValueAvailable -= OnSystemConfiguration;
			communicationValueAvailableRegistered = false;
		}

		/// <summary>
		/// Tooltip-Handling : wird bei jedem Anzeigen des Tooltip aufgerufen, somit hat der Tooltipp immer den aktuellen Status
		/// </summary>
		void OnToolTipOpening1 (object sender, ToolTipEventArgs e) {
			if ( communicationName1!=null && communicationName1!="" ) {
				long min = communicationProvider.getMinValue(communicationName1);
				long max = communicationProvider.getMaxValue(communicationName1);
				long defaultValue = communicationProvider.getDefaultValue(communicationName1);
				if ( InputType1=="servo" ) {
					min/=2;
					max/=2;
					defaultValue/=2;
				}
				string resName = communicationName1;
				if ( AlternameResourceName!="" ) {
					resName = AlternameResourceName;
				}
				string desc = communicationProvider.getDescription(resName);
				if ( desc=="" ) {
					desc = VALLATECControlManager.getText("TOOLTIP_MISSING");
				}
				value1.setToolTip(desc, communicationProvider.getName(resName), VALLATECControlManager.getText("TOOLTIP_DEFAULT")+" "+defaultValue+"\r"+VALLATECControlManager.getText("TOOLTIP_RANGE")+" "+min+".."+max);
			}
		}
		
		/// <summary>
		/// Tooltip-Handling : wird bei jedem Anzeigen des Tooltip aufgerufen, somit hat der Tooltip immer den aktuellen Status
		/// </summary>
		void OnToolTipOpening2 (object sender, ToolTipEventArgs e) {
			if ( communicationName2!=null && communicationName2!="" ) {
				long min = communicationProvider.getMinValue(communicationName2);
				long max = communicationProvider.getMaxValue(communicationName2);
				long defaultValue = communicationProvider.getDefaultValue(communicationName2);
				if ( InputType2=="servo" ) {
					min/=2;
					max/=2;
					defaultValue/=2;
				}
				string resName = communicationName2;
				if ( AlternameResourceName!="" ) {
					resName = AlternameResourceName;
				}
				string desc = communicationProvider.getDescription(resName);
				if ( desc=="" ) {
					desc = VALLATECControlManager.getText("TOOLTIP_MISSING");
				}
				value2.setToolTip(desc, communicationProvider.getName(resName), VALLATECControlManager.getText("TOOLTIP_DEFAULT")+" "+defaultValue+"\r"+VALLATECControlManager.getText("TOOLTIP_RANGE")+" "+min+".."+max);
			}
		}

		void OnSystemConfiguration(object sender, EventArgs e) {
			updateValue();
		}
		
		void internal_updateValue() {
			if ( CommunicationName1!=null && CommunicationName1!="" && CommunicationName2!=null && CommunicationName2!="" && communicationProvider!=null ) {
				setValue1((int)communicationProvider.getValue(CommunicationName1));
				setValue2((int)communicationProvider.getValue(CommunicationName2));
			}
			setVisible(getVisibilityConditionResult());
		}
		
		public void updateValue() {
			if ( this.Dispatcher.CheckAccess() ) {
				internal_updateValue();
			} else{ 
				this.Dispatcher.BeginInvoke(new System.Action(() => {
					internal_updateValue();

				}), new object[] {});
			}
		}

		void OnValueChange1(object sender, EventArgs e) {
			if ( CommunicationName1!=null && CommunicationName1!="" ) {
				communicationProvider.setValue(CommunicationName1, getValue1());
			}
			fireValueChange();
		}
		
		void OnValueChange2(object sender, EventArgs e) {
			if ( CommunicationName2!=null && CommunicationName2!="" ) {
				communicationProvider.setValue(CommunicationName2, getValue2());
			}
			fireValueChange();
		}
		
		public void fireValueChange() {
			if ( ValueChange!=null ) {
				ValueChange(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// liefert den aktuellen Wert
		/// </summary>
		public int getValue1() { return value1.getValue(); }
		public int getValue2() { return value2.getValue(); }
		
		/// <summary>
		/// setzt den Wert für das Eingabefeld
		/// </summary>
		public void setValue1(int value) { 
			value1.setValue(value); 
		}	
		public void setValue2(int value) { 
			value2.setValue(value); 
		}	

		/// <summary>
		/// Eingabetyp des Eingabefeldes
		/// </summary>
		public string InputType1 {
			get { return value1.InputType; }
			set { value1.InputType = value; }
		}
		public string InputType2 {
			get { return value2.InputType; }
			set { value2.InputType = value; }
		}
		
		public double ValueOffset {
		    get { return value2.Margin.Right; }
		    set { value2.Margin = new System.Windows.Thickness(value2.Margin.Left,value2.Margin.Top,value,value2.Margin.Bottom); }
		}

		/// <summary>
		/// Hintergrundfarbe der Box
		/// </summary>
		public Brush Background1 {
			get { return value1.Background; }
			set { value1.Background = value; }
		}
		public Brush Background2 {
			get { return value2.Background; }
			set { value2.Background = value; }
		}
		
		/// <summary>
		/// Hintergrundfarbe des Eingabefeldes
		/// </summary>
		public Brush NumberBackground1 {
			get { return value1.NumberBackground; }
			set { value1.NumberBackground = value; }
		}
		public Brush NumberBackground2 {
			get { return value2.NumberBackground; }
			set { value2.NumberBackground = value; }
		}
		
		/// <summary>
		/// Sichtbarkeit des Fehler-Icons
		/// </summary>
		public Visibility ErrorIconVisible {
			get { return errorIcon.Visibility; }
			set { errorIcon.Visibility = value; }
		}
		
		/// <summary>
		/// setzen des Tooltips für das Errorfenster auf das übergebene Objekt, kann somit auch ausgelesen werden
		/// </summary>
		/// <param name="tt">Tooltip</param>
		public void setErrorIconTooltip(ToolTip tt) {
			errorIcon.ToolTip = tt;
		}

		/// <summary>
		/// Einheit nach dem Eingabefeld
		/// </summary>
		public string Unit1 {
			get { return value1.Unit; }
			set { value1.Unit = value; }
		}
		public string Unit2 {
			get { return value2.Unit; }
			set { value2.Unit = value; }
		}

		/// <summary>
		/// 2-wertige Property: liefert die Breite des Eingabefeldes als Double-Wert
		/// </summary>
		public double EditWidth1 {
			get { return value1.Width; }
			set { value1.Width = value; }
		}
		public double EditWidth2 {
			get { return value2.Width; }
			set { value2.Width = value; }
		}

		public void setVisible(bool visible) {
			FoldableGroup group = util.UITool.findParent<FoldableGroup>(this);
			if ( group!=null ) {
				group.setVisible(this, visible);
			} else {
				Visibility = visible? Visibility.Visible : Visibility.Collapsed;
			}
		}
		
		public bool AutoUpdateOnLoad { get; set; }

		/// <summary>
		/// wird benötigt um statische Inputnamen unter dem alten Namen zu suchen, notwendig für Fertigungstools (da deren Resourcen unter dem alten Namen liegen)
		/// </summary>
		public string AlternameResourceName { get; set; }

		public event EventHandler ValueChange;
	}
}
