using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TalsaLia.util;
using TalsaLia.component.data.provider;

namespace TalsaLia.component.data
{
    /// <summary>
    /// A data component with a number.
    /// </summary>
    public partial class DataNumberComponent : UserControl, DataComponent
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
        /// Starts empty, so re-applying it from CommunicationName registers no change handler until
        /// a condition is set.
        /// </summary>
        private string visibilityCondition = "";

        /// <summary>
        /// Is the dependency object visible in the oblect tree?
        /// </summary>
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// Object path of the number and the key for its limits and default. Description and
        /// display name use AlternameResourceName instead when that is not empty.
        /// </summary>
        private string communicationName;

        /// <summary>
        /// Starts as the "default" provider. Handlers attach to the provider that is current when
        /// CommunicationName is set; a provider set later takes them over.
        /// </summary>
        private IDataProvider communicationProvider;

        /// <summary>
        /// Records which provider events are subscribed, so OnLoaded and OnUnloaded attach and
        /// detach the same handlers.
        /// </summary>
        private bool communicationValueAvailableRegistered;
        private bool communicationValueChangeRegistered;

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
        public DataNumberComponent()
        {
            this.InitializeComponent();
            // User edits in the inner NumberBox reach the provider through OnValueChange.
            this.value.ValueChange += new EventHandler(this.OnValueChange);
            // Non-empty placeholder until OnToolTipOpening builds the real text.
            this.value.setToolTip(" ", "", "");
            this.AlternameResourceName = "";

            this.AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;
            this.communicationProvider = DataProvider.getProvider("default");
            // Loaded and Unloaded can fire more than once, so subscriptions follow each pair.
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only handlers whose flag is set are re-attached. A setter may have attached one
            // already, so each is removed before it is added and one subscription stays.
            if (communicationValueAvailableRegistered)
            {
                communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
            }
            if (communicationValueChangeRegistered)
            {
                communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
                communicationProvider.ValueChange += new EventHandler(this.OnSystemConfiguration);
            }
            // Only the first Loaded refreshes the value. The cleared flag leaves later refreshes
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
                // and method.
                communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
            }
            if (communicationValueChangeRegistered)
            {
                communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            }
        }

        // **********************************************************
        //
        // Dependency Properties
        //
        // **********************************************************

        /// <summary>
        /// Attached property for the input name.
        /// </summary>
        public static readonly DependencyProperty InputNameProperty = DependencyProperty.RegisterAttached(
            "InputName", typeof(string), typeof(DataNumberComponent),
            new FrameworkPropertyMetadata("def", new PropertyChangedCallback(OnInputNameChanged)));

        /// <summary>
        /// The input name as label content.
        /// </summary>
        public string InputName
        {
            get
            {
                // Content starts as an empty string from the XAML and must not be null here.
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
            // Runs only on a change, so the default "def" never reaches the label. The InputName
            // CLR property writes the label without updating this property.
            DataNumberComponent component = (DataNumberComponent)source;
            component.InputName = (string)e.NewValue;
        }

        /// <summary>
        /// Name of the communication provider.
        /// Used to access a provider with above name, that is set by <codeDataProvider>.
        /// </summary>
        public string CommunicationProviderName
        {
            get
            { 
                string result = "default";
                // Falls back to "default" when no provider is set.
                if (this.communicationProvider != null)
                {
                    result = this.communicationProvider.getCommunicationProviderName();
                }
                return result;
            }
            set
            {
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
                // A null or empty name, or no provider, leaves the control unbound with the box's
                // own limits.
                if (this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                {
                    // set min, max, stepsize, etc .. from the resource file
                    this.value.MinValue = (int)this.communicationProvider.getMinValue(this.CommunicationName);
                    // Limits must fit in an int; the cast keeps only the low 32 bits of a larger
                    // value.
                    this.value.MaxValue = (int)this.communicationProvider.getMaxValue(this.CommunicationName);

                    this.communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                    this.communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
                    this.communicationValueAvailableRegistered = true;
                    // The condition setter registers the change handler only once a name exists,
                    // so re-applying it here makes the attribute order irrelevant.
                    this.VisibilityCondition = this.visibilityCondition;
                }
            }
        }

        /// <summary>
        /// An object path as name string.
        /// <para>
        /// As long as the result is FALSE, the current component will be hidden by a 
        /// surounding <classFoldableGroup> component.
        /// </para>
        /// <para>
        /// The conditon is valid for the system variable and the content of the mechContConfigFile.
        /// If the path pointed to an other data value, the condition won't work!
        /// </para> 
        /// </summary>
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
                // Nothing is registered for an empty condition, but visibility is still evaluated
                // below.
                if (this.visibilityCondition != "" && this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                {
                    this.registerValueChange();
                }

                // set the current visibility
                this.setVisible(this.getVisibilityConditionResult());
            }
        }

        // **********************************************************
        //
        // functions
        //
        // **********************************************************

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
        /// Enable the valueChange event handler for the specified communication object.
        /// </summary>
        public void registerValueChange()
        {
            // Removing the handler first keeps one subscription, however often this is called.
            this.communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            this.communicationProvider.ValueChange += new EventHandler(this.OnSystemConfiguration);
            this.communicationValueChangeRegistered = true;
        }

        /// <summary>
        /// Disable the valueChange event handler for the specified communication object.
        /// <para>
        /// Called from the enclosing folding group when no componets are visible.
        /// </para>
        /// </summary>
        public void unregisterValueChange()
        {
            this.communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
            // Cleared so a later Loaded does not re-attach the handler.
            this.communicationValueChangeRegistered = false;
        }
        public void unregisterValueAvailable()
        {
            communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
            // Cleared so a later Loaded does not re-attach the handler.
            this.communicationValueAvailableRegistered = false;
        }

        // **********************************************************
        //
        // private functions
        //
        // **********************************************************


        /// <summary>
        /// Sets the tool tip text for both of the on-screen works.
        /// Show the minimum, maximum and starteup value of the communication object.
        /// </summary>
        /// <param name="sender">Dummy.</param>
        /// <param name="e">Dummy.</param>
        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Limits, default and texts are read on each opening, so provider changes show up the
            // next time the tooltip opens.
            if (this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null)
            {
                // give the number box the min..max and default values
                long minValue = this.communicationProvider.getMinValue(this.CommunicationName);
                long maxValue = this.communicationProvider.getMaxValue(this.CommunicationName);
                this.value.MinValue = (int)minValue;
                // The box gets the raw limits before any halving below.
                this.value.MaxValue = (int)maxValue;

                long defaultValue = this.communicationProvider.getDefaultValue(this.communicationName);
                // For "servo" only the tooltip numbers are halved. For example, min 0, max 200 and
                // default 100 show as 0..100 and 50. Integer division truncates toward zero, so
                // 201 shows as 100.
                if (this.InputType == "servo")
                {
                    // velocity and acceleration are inidcated ie " 100%", but min, max, and default gets composed of
                    // percent + fraction
                    minValue /= 2;
                    maxValue /= 2;
                    defaultValue /= 2;
                }
                
                string whichName = this.communicationName;
                // The alternate name replaces the object path only for the description and the
                // display name.
                if (this.AlternameResourceName != "")
                {
                    whichName = UITool.formatAlternateName(this.AlternameResourceName, this.communicationName);
                }
                string description = this.communicationProvider.getDescription(whichName);
                if (description == "")
                {
                    // An empty description falls back to the TOOLTIP_MISSING text.
                    description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                }
                // The unit follows each number directly and ends with a space. With Unit "%" and
                // the example above, the range reads "0..100% ".
                string unit = "";
                    if (this.Unit != null && this.Unit != "")
                {
                    unit = this.Unit + " ";
                }
                // Default and range are two lines separated by a carriage return.
                this.value.setToolTip(description, this.communicationProvider.getName(whichName),
                        VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + defaultValue + unit + "\r" + 
                        VALLATECControlManager.getText("TOOLTIP_RANGE") + " " + minValue + ".." + maxValue + unit
                        );
 
            }
        }

        /// <summary>
        /// Respond to the "configuration changed" event.
        /// </summary>
        /// <param name="sender">Dummy-</param>
        /// <param name="e">Dummy.</param>
        private void OnSystemConfiguration(object sender, EventArgs e)
        {
            this.updateValue();
        }

        /// <summary>
        /// Update the number of the required communication object.
        /// </summary>
        private void internal_updateValue()
        {
            // Without a bound name only the visibility is refreshed.
            if( this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null )
            {
                this.setValue((int)this.communicationProvider.getValue(communicationName));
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
            // Provider events may arrive on another thread, and WPF elements may only be changed
            // by their owner thread. On that thread the update runs at once; otherwise it is
            // queued and runs after this call returns.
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
        /// A NumberBox inside the element has set its value.
        /// <para>
        /// Reads back the value and ensures, that the value was set communication provider system.
        /// </para>
        /// <para>
        /// Called, if the user has changed the value inside the component.
        /// </para>
        /// </summary>
        /// <param name="sender">Dummy.</param>
        /// <param name="e">Dummy.</param>
        private void OnValueChange(object sender, EventArgs e)
        {
            // Without a name the edit stays local, but listeners are still notified.
            if( this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null )
            {
               this.communicationProvider.setValue(communicationName, this.getValue());
            }
            // Listeners run after the provider has the new value.
            this.fireValueChange();
        }



        /// <summary>
        /// Fires the value change event.
        /// </summary>
        public void fireValueChange()
        {
            if (this.ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }

        }


        /// <summary>
        /// Get the value from "value".
        /// </summary>
        /// <returns>The value value.</returns>
        public int getValue()
        {
            return this.value.getValue();
        }

        /// <summary>
        /// Set the value to "value".
        /// </summary>
        /// <param name="value">The new value.</param>
        public void setValue(int value)
        {
            this.value.setValue(value);
        }

        /// <summary>
        /// The xaml commandline attribute "inputType".
        /// </summary>
        public string InputType
        {
            get
            {
                return this.value.InputType;
            }
            set
            {
                // Also decides whether the tooltip halves its numbers ("servo").
                this.value.InputType = value;
            }
        }

        /// <summary>
        /// The number border color.
        /// </summary>
        public Brush NumberBorder
        {
            get
            {
                return this.value.Background;
            }
            set
            {
                // The border colour is carried by the inner box's Background.
                this.value.Background = value;
            }
        }

        /// <summary>
        /// The number background color.
        /// </summary>
        public Brush NumberBackground
        {
            get
            {
                return this.value.NumberBackground;
            }
            set
            {
                this.value.NumberBackground = value;
            }
        }


        /// <summary>
        /// The xaml commandline attribute "unti".
        /// <para>
        /// Sets the "%" attribut of the sliderBox and number box.
        /// If it weren't set, the components shows "o degree" ". 
        /// </para>
        /// </summary>
        public string Unit
        {
            get
            {
                return this.value.Unit;
            }
            set
            {
                // Also appended to the tooltip's default and range.
                this.value.Unit = value;
            }
        }

        /// <summary>
        /// The "300pt" attribut of the NumberBox.
        /// But will be overridden by "Width".
        /// </summary>
        public double EditWidth
        {
            get
            {
                return this.value.Width;
            }
            set
            {
                // Width of the inner box only, not of the whole component.
                this.value.Width = value;
            }
        }

        /// <summary>
        /// Sets this DataComponent as visible or hidden.
        /// </summary>
        /// <param name="visible">If to show or hide this DataComponent.</param>
        public void setVisible(Boolean visible)
        {
            // Inside a FoldableGroup the group applies the change, so it can take its other
            // children into account. Outside one, the control collapses and frees its layout
            // space.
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

        // ************************************************************************
        //
        // Events
        //
        // ************************************************************************

        /// <summary>
        /// Collects events for value changes.
        /// </summary>
        public event EventHandler ValueChange;
    }
}
