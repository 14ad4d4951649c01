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
    /// A data component with a floating point number.
    /// </summary>
    public partial class DataFloatingNumberComponent : UserControl, DataComponent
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
        /// Starts empty, so a re-apply from the CommunicationName setter registers no change
        /// handler until a condition is set.
        /// </summary>
        private string visibilityCondition = "";

        /// <summary>
        /// Is the dependency object visible in the oblect tree?
        /// </summary>
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// Object path of the number in the provider. It is also the key for its limits and default
        /// value.
        /// </summary>
        private string communicationName;

        /// <summary>
        /// Starts as the "default" provider. Handlers attach to whichever provider is current when
        /// CommunicationName is set, so CommunicationProviderName has to come first.
        /// </summary>
        private IDataProvider communicationProvider;

        /// <summary>
        /// Records which provider events are subscribed. OnLoaded and OnUnloaded use these flags to
        /// attach and detach the same handlers.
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
        public DataFloatingNumberComponent()
        {
            // Creates the inner FloatingNumberBox that the next lines hook into.
            this.InitializeComponent();
            // User edits in the box reach the provider through OnValueChange.
            this.value.ValueChange += new EventHandler(this.OnValueChange);
            // Non-empty placeholder until OnToolTipOpening builds the real text.
            this.value.setToolTip(" ", "", "");
            this.AlternameResourceName = "";

            this.AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;
            this.communicationProvider = DataProvider.getProvider("default");
            // Loaded and Unloaded can fire more than once, so subscriptions are re-attached and
            // dropped with each pair.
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
            // Refreshes on the first Loaded only; afterwards provider events drive the updates.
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
                // Removing a new delegate works because delegates compare equal by target and
                // method. The provider then no longer holds this control.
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
            "InputName", typeof(string), typeof(DataFloatingNumberComponent),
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
            // Called only on a change, so the default "def" never reaches the label. The InputName
            // CLR property writes the label without updating this property.
            DataFloatingNumberComponent component = (DataFloatingNumberComponent)source;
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
                // Reported when no provider is set.
                string result = "default";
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
                // A null or empty name, or no provider, leaves the control unbound and its
                // visibility untouched.
                if (this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                {
                    this.value.MinValue = (int)this.communicationProvider.getMinValue(this.communicationName);
                    this.value.MaxValue = (int)this.communicationProvider.getMaxValue(this.communicationName);

                    this.communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                    this.communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
                    this.communicationValueAvailableRegistered = true;
                    // Re-applies the stored condition. Its setter registers the change handler
                    // only once a name exists, so the attribute order does not matter.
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
                // Nothing is registered for an empty condition, yet visibility is still evaluated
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
            // Clearing the flag keeps a later Loaded from re-attaching the handler.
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
            // Limits, default and texts are read on each opening, so changes in the provider show
            // up the next time the tooltip opens. Without a name the tooltip keeps its last text.
            if (this.communicationName != null && this.communicationName != "")
            {
                // give the number box the min..max and default values

                #region min/max/default and unit
                long minValue = this.communicationProvider.getMinValue(this.communicationName);
                long maxValue = this.communicationProvider.getMaxValue(this.communicationName);
                long defaultValue = this.communicationProvider.getDefaultValue(this.communicationName);
                #endregion

                // The alternate name replaces the object path only for the description and the
                // display name. Limits and default still come from CommunicationName.
                string whichName = this.communicationName;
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
                // The unit follows each number directly and ends with a space. With Unit "mm" the
                // range line ends "..<max>mm ".
                string unit = "";
                if (this.Unit != null && this.Unit != "")
                { 
                    unit = this.Unit + " ";
                }
                // Default and range go on two lines separated by a carriage return. All three
                // numbers use the same conversion as the box.
                this.value.setToolTip(description, this.communicationProvider.getName(whichName),
                        VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + number2display(defaultValue) + unit + "\r" +
                        VALLATECControlManager.getText("TOOLTIP_RANGE") + " " + number2display(minValue) + ".." + number2display(maxValue) + unit
                        );
            }
        }

        /// <summary>
        /// Convert a int32 to a display string.
        /// </summary>
        /// <param name="value">Value as number.</param>
        /// <returns>Value as string.</returns>
        private string number2display(long value)
        {
            // Formats the raw integer with the FloatingNumberBox conversion for the current
            // InputType, so the tooltip matches how the box shows numbers.
            return FloatingNumberBox.convertToDisplayString(value, this.InputType);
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
        /// Update the visibility obn the current text, if dependent from values
        /// on the development unit.
        /// </summary>
        private void internal_updateValue()
        {
            // Without a bound name only the visibility is refreshed.
            if (this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null)
            {
                // The box holds the raw integer from the provider, and InputType decides its
                // displayed form.
                this.setValue((int)this.communicationProvider.getValue(this.communicationName));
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
            if (this.Dispatcher.CheckAccess())
            {
                this.internal_updateValue();
                return;
            }
            this.Dispatcher.BeginInvoke(
                    new Action(() => this.internal_updateValue()),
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
            if (CommunicationName != null && CommunicationName != "")
            {
                this.communicationProvider.setValue(CommunicationName, this.getValue());
            }
            // Listeners run after the provider has received the new value.
            this.fireValueChange();
        }



        /// <summary>
        /// Fires the value change event.
        /// </summary>
        public void fireValueChange()
        {
            if (ValueChange != null)
            {
                ValueChange(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Get the value from <codevalue>.
        /// </summary>
        /// <returns>The value value.</returns>
        public int getValue()
        {
            // The raw integer, not the displayed decimal form.
            return this.value.getValue();
        }

        /// <summary>
        /// Set the value to <codevalue>.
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
                // Also selects the conversion number2display uses for the tooltip numbers.
                return this.value.InputType;
            }
            set
            {
                this.value.InputType = value;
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
                // Also appended to the tooltip's default and range.
                return this.value.Unit;
            }
            set
            {
                this.value.Unit = value;
            }
        }

        /// <summary>
        /// The "300pt" attribut of the NumberBox.
        /// This attribut overrides the Width
        /// </summary>
        public double EditWidth
        {
            get
            {
                // Sets the width of the inner box only, not of the whole component.
                return this.value.Width;
            }
            set
            {
                this.value.Width = value;
            }
        }

        /// <summary>
        /// Width of a single step.
        /// </summary>
        public double SingleStepIncrement
        {
            get
            {
                return this.value.SingleStepIncrement;
            }
            set
            {
                this.value.SingleStepIncrement = value;
            }
        }

        /// <summary>
        /// Witdth of a auto stap.
        /// </summary>
        public double AutoStepIncrement
        {
            get
            {
                return this.value.AutoStepIncrement;
            }
            set
            {
                this.value.AutoStepIncrement = value;
            }
        }

        /// <summary>
        /// Color of the border line around the number.
        /// INHERITED.
        /// </summary>
        public Brush NumberBorder
        {
            get
            {
                // The border colour is carried by the inner box's Background.
                return this.value.Background;
            }
            set
            {
                this.value.Background = value;
            }
        }

        /// <summary>
        /// Color of the background of the number (no border).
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
        /// Sets this DataComponent as visible or hidden.
        /// </summary>
        /// <param name="visible">If to show or hide this DataComponent.</param>
        public void setVisible(Boolean visible)
        {
            // Inside a FoldableGroup the group applies the change, so it can weigh its other
            // children. Outside one, the control collapses and gives up its layout space.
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
