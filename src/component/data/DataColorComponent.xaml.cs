using TalsaLia.component.data.provider;
using TalsaLia.dialog;
using TalsaLia.util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalsaLia.component.data
{
    /// <summary>
    /// Displays the current color.
    /// Click on the color field opens a color selection dialog.
    /// </summary>
    public partial class DataColorComponent : UserControl, DataComponent
    {
        // ************************************************************************
        //
        // Attributes
        //
        // ************************************************************************

        /// <summary>
        /// Is this component automatically updated with AUTOUPDATE at "control init"?
        /// </summary>
        public bool AutoUpdateOnLoad { get; set; }

        /// <summary>
        /// Starts empty, so re-applying it from the CommunicationName setter registers no change
        /// handler until a condition is actually set.
        /// </summary>
        private string visibilityCondition = "";

        /// <summary>
        /// Is the dependency object visible in the oblect tree?
        /// </summary>
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// Object path of the colour. The channels are read and written as "&lt;name&gt;.red",
        /// "&lt;name&gt;.green" and "&lt;name&gt;.blue", so "Sys.Lamp" gives "Sys.Lamp.red".
        /// </summary>
        private string communicationName;

        /// <summary>
        /// Starts as the "default" provider. Handlers attach to the provider that is current when
        /// CommunicationName is set; a provider set later takes them over.
        /// </summary>
        private IDataProvider communicationProvider;

        /// <summary>
        /// Records which provider events were subscribed, so OnLoaded and OnUnloaded attach and
        /// detach exactly those.
        /// </summary>
        private bool communicationValueAvailableRegistered;
        private bool communicationValueChangeRegistered;

        /// <summary>
        /// True while OnColorPopup writes the three channels. Without it, a provider event raised
        /// during those writes would read back a mix of new and old channels.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Last colour loaded from the provider or confirmed in the dialog, and the colour the
        /// dialog opens with. The public setValue does not change these.
        /// </summary>
        private byte red, green, blue;

        /// <summary>
        /// An alternative object name for the output field ({0} is a placeholder).
        /// Use it when the <codeComName> attribut does NOT point to the object name inside the 
        /// SMC object (This is also NOT the Beckhoff datagraph object name).  
        /// To position an object name to the "name field", the ComName must contain
        /// the following ct-strin: "<{0}>", where {0} is a part of the datagraph name, e.g.
        ///   "Sys.Misc.<{0}>" and then the attribute "alternameresourcename" can specify the
        /// resourcename of the component: AlternameResourceName="InputContrast_{0}" where
        /// {0} is the text inside the communication name string.
        /// </summary>
        public string AlternameResourceName { get; set; }

        // ************************************************************************
        //
        // Constructor
        //
        // ************************************************************************


        /// <summary>
        /// Constructor.
        /// <para>
        /// Creates the control from the XAML description.
        /// </para>
        /// </summary>
        public DataColorComponent()
        {
            // Must run first, because it creates the label and the rectangle used below.
            InitializeComponent();
            this.value.MouseDown += new MouseButtonEventHandler(this.OnColorPopup);
            this.value.ToolTipOpening += new ToolTipEventHandler(this.OnToolTipOpening);
            // WPF raises ToolTipOpening only when ToolTip is not null. The empty string lets the
            // real text be built there on each opening.
            this.value.ToolTip = "";
            this.AlternameResourceName = "";


            this.AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;
            this.communicationProvider = DataProvider.getProvider("default");
            // Loaded and Unloaded can fire more than once, for example when the control is removed
            // and added again, so provider subscriptions follow each pair.
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Re-attaches only the handlers whose flags say they were registered. A setter may have
            // attached one already, so each is removed before it is added and one subscription stays.
            if (communicationValueAvailableRegistered) { 
                communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
            }
            if (communicationValueChangeRegistered) { 
                communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
                communicationProvider.ValueChange += new EventHandler(this.OnSystemConfiguration);
            }
            // Only the first Loaded refreshes the value. Clearing the flag leaves later refreshes
            // to provider events.
            if (AutoUpdateOnLoad)
            { 
                updateValue();
                AutoUpdateOnLoad = false;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (communicationValueAvailableRegistered)
            {
                // A new delegate removes the earlier one because delegates compare equal by target
                // and method. This drops the provider's reference to this control.
                communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
            }
            if (communicationValueChangeRegistered)
            {
                communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            }
        }


        // ************************************************************************
        //
        // Properties
        //
        // ************************************************************************

        /// <summary>
        /// Attached property for the input name.
        /// </summary>
        public static readonly DependencyProperty InputNameProperty = DependencyProperty.RegisterAttached(
            "InputName", typeof(string), typeof(DataColorComponent),
            new FrameworkPropertyMetadata("def", new PropertyChangedCallback(OnInputNameChanged)));

        /// <summary>
        /// The input name as label content.
        /// </summary>
        public string InputName
        {
            get
            {
                // The label starts with an empty string from the XAML, and Content must not be
                // null here.
                return this.inputName.Content.ToString();
            }

            set
            {
                this.inputName.Content = value;
            }
        }

        /// <summary>
        /// CALLED FROM THE XAML THEN THE ATTRIBUTE 'InputName' WILL BE SET!!!
        /// Set the inputFieldName of the source object to the new xaml value,
        /// if it was changed.
        /// </summary>
        /// <param name="source">The owner of the two texts.</param>
        /// <param name="e">Old and new texts.</param>
        private static void OnInputNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the property changes, so the metadata default "def" never reaches the
            // label. The InputName CLR property writes the label directly and does not update this
            // property.
            DataColorComponent component = (DataColorComponent) source;
            component.InputName = (string) e.NewValue;
        }

        /// <summary>
        /// Name of the communication provider.
        /// Used to access a provider with above name, that is set by <codeDataProvider>.
        /// </summary>
        public string CommunicationProviderName
        {
            get { 
                // Name reported when no provider is set.
                string result = "default";
                if (this.communicationProvider != null)
                {
                    result = this.communicationProvider.getCommunicationProviderName();
                }
                return result;
            }
            set {
                // Set after the name, the new provider takes over: the old one's handlers are
                // removed and the name is bound again.
                if (this.communicationProvider != null)
                {
                    this.OnUnloaded(this, null);
                }
                this.communicationProvider = DataProvider.getProvider(value);
                this.CommunicationName = this.communicationName;
            }
        }

        /// <summary>
        /// The communication pair object path as object name string.
        /// </summary>
        public string CommunicationName
        {
            get
            {
                return this.communicationName;
            }
            set
            {
                this.communicationName = value;
                // A null or empty name, or no provider, leaves the control unbound: nothing is
                // subscribed and visibility is not re-evaluated here.
                if (this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                { 
                    this.communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                    this.communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
                    this.communicationValueAvailableRegistered = true;
                    // The condition setter registers the change handler only once a name exists.
                    // Re-applying the stored condition here makes the outcome independent of the
                    // order in which the two attributes are set.
                    this.VisibilityCondition = this.visibilityCondition;
                }
            }
        }

        public string VisibilityCondition
        {
            get
            {
                return this.visibilityCondition;
            }
            set
            {
                this.visibilityCondition = value;
                this.visibilityConditionCalculation.setCondition(value);
                // An empty condition registers nothing, but visibility is still evaluated below.
                if (this.visibilityCondition != "" && this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                {
                    this.registerValueChange();
                }

                // set the current visibility
                this.setVisible(this.getVisibilityConditionResult());
            }
        }

        // ************************************************************************
        //
        // public functions
        //
        // ************************************************************************

        /// <summary>
        /// Checks the result of the internal condition string.
        /// This method is used by the FoldableGroup component to check, if its visibility
        /// must be updated. 
        /// <para>
        /// The result is retrieved from the communication provider as integer:
        /// TRUE is <value>0</value> and FALSE is any other number.
        /// </para>
        /// </summary>
        /// <returns>The result of the visibility condition.</returns>
        public bool getVisibilityConditionResult()
        {
            return this.visibilityConditionCalculation.calculate(this.communicationProvider, true);
        }

        /// <summary>
        /// Enable the valueChange event handler for the system configured communication object.
        /// </summary>
        public void registerValueChange()
        {
            // Removing the handler first keeps one subscription, however often this is called.
            this.communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            this.communicationProvider.ValueChange += new EventHandler(this.OnSystemConfiguration);
            this.communicationValueChangeRegistered = true;
        }

        /// <summary>
        /// Disable the valueChange event handler for the system configured communication object.
        /// <para>
        /// Called from the enclosing folding group when no componets are visible.
        /// </para>
        /// </summary>
        public void unregisterValueChange()
        {
            this.communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            this.communicationValueChangeRegistered = false;
        }

        public void unregisterValueAvailable()
        {
            communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
            // Cleared so a later Loaded does not re-attach the handler.
            this.communicationValueAvailableRegistered = false;
        }
        // ************************************************************************
        //
        // private functions
        //
        // ************************************************************************


        /// <summary>
        /// Sets the tool tip text of the color field.
        /// </summary>
        /// <param name="sender">Dummy.</param>
        /// <param name="e">Dummy.</param>
        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if( this.communicationName != null && this.communicationName != "" )
            {
                string whichName = this.communicationName;
                // The alternate name is used only for the description and the display name. The
                // colour is still read under CommunicationName.
                if( this.AlternameResourceName != "") whichName = UITool.formatAlternateName(this.AlternameResourceName, this.communicationName);
                string description = this.communicationProvider.getDescription(whichName);
                if (description == "") description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                // The text is built on each opening, so it reflects the provider's texts at that
                // moment.
                this.value.ToolTip = UITool.createTooltip(description, this.communicationProvider.getName(whichName), "", 220);
                
            }
        }

        /// <summary>
        /// Respond to the "configuration changed" event.
        /// </summary>
        /// <param name="sender">Dummy-</param>
        /// <param name="e">Dummy.</param>
        private void OnSystemConfiguration(object sender, EventArgs e)
        {
            if (!updating)
            {
                updateValue();
            }
        }

        /// <summary>
        /// Update the number of the required communication object.
        /// </summary>
        private void internal_updateValue()
        {
            if (this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null) {
                // Each channel is a separate provider value, and the cast to byte does no range
                // check.
                this.red   = (byte)this.communicationProvider.getValue(this.CommunicationName + ".red");
                this.green = (byte)this.communicationProvider.getValue(this.CommunicationName + ".green");
                this.blue  = (byte)this.communicationProvider.getValue(this.CommunicationName + ".blue");
                this.setValue(this.red, this.green, this.blue);
            }
            // check for visibility condition
            this.setVisible(this.getVisibilityConditionResult());
        }

        /// <summary>
        /// Update the number of the required communication object.
        /// Puts yourself in the queue of the dispatcher and works as soon as possible.
        /// </summary>
        public void updateValue()
        {
            // Provider events may come from another thread, and WPF elements may only be touched
            // by the thread that owns them. On that thread the update runs at once; otherwise it
            // is queued and runs after this method has returned.
            if( this.Dispatcher.CheckAccess() )
            {
                this.internal_updateValue();
                return;
            }
            this.Dispatcher.BeginInvoke(
                    new Action( () => this.internal_updateValue()),
                    new object[] { }
                    );
        }

        /// <summary>
        /// Open a modal dialog for setting a specific color.
        /// </summary>
        /// <param name="sender">Dummy.</param>
        /// <param name="e">Dummy.</param>
        private void OnColorPopup(object sender, EventArgs e )
        {
            ColorSelectWindow dlg = new ColorSelectWindow();
            dlg.Header = this.InputName;
            // GetWindow returns null outside a window, and the dialog then has no owner.
            dlg.Owner = Window.GetWindow(this);
            dlg.setColor(this.red, this.green, this.blue);
            dlg.ShowDialog();
            // ShowDialog blocks until the dialog closes. A cancel leaves the display, the provider
            // and the fields unchanged.
            if (dlg.WasOk)
            {
                byte r, g, b;
                dlg.getColor(out r, out g, out b);
                this.setValue(r, g, b);
                // Without a name the colour is only shown locally, but listeners are still
                // notified below.
                if (this.CommunicationName != null && this.CommunicationName != "")
                {
                    // Blocks OnSystemConfiguration for the three writes below.
                    this.updating = true;
                    this.communicationProvider.setValue(this.CommunicationName + ".red", r);
                    this.communicationProvider.setValue(this.CommunicationName + ".green", g);
                    this.communicationProvider.setValue(this.CommunicationName + ".blue", b);
                    this.updating = false;
                }
                // Updated after the writes so the next dialog opens with this colour.
                this.red = r;
                this.green = g;
                this.blue = b;
                // Listeners run after the provider holds the new colour.
                this.fireValueChange();
            }
        }

        /// <summary>
        /// Set the interal value and update the output field.
        /// </summary>
        /// <param name="red">The new red part.</param>
        /// <param name="green">The new green part.</param>
        /// <param name="blue">The new blue part.</param>
        public void setValue(byte red, byte green, byte blue)
        {
            // Changes only the displayed fill. The stored channels and the provider stay as they
            // are.
            this.value.Fill = new SolidColorBrush(Color.FromRgb(red, green, blue));
        }


        /// <summary>
        /// Sets this DataComponent as visible or hidden.
        /// </summary>
        /// <param name="visible">If to show or hide this DataComponent.</param>
        public void setVisible(Boolean visible)
        {
            // Inside a FoldableGroup the group applies the change, so it can take its other
            // children into account. Outside one, the control collapses itself and frees its
            // layout space.
            FoldableGroup group = UITool.findParent<FoldableGroup>(this);
            if (group != null)
            {
                group.setVisible(this, visible);
            }
            else
            {
                this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fires the value change event.
        /// </summary>
        public void fireValueChange()
        {
            // Skips the call when nobody has subscribed.
            if (this.ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Collects events for value changes.
        /// </summary>
        public event EventHandler ValueChange;
    }
}
