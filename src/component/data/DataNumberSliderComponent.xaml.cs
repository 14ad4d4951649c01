/*
 * Binds a slider and a paired number box to one named value held by an IDataProvider. Setting
 * CommunicationName reads that value's range from the provider and subscribes to its events.
 * Provider events then reload the value through updateValue on the UI thread. User edits on either
 * control go back to the provider through setValue on the provider. The shared updating flag marks
 * programmatic changes so they are not written back. The provider subscriptions are dropped on
 * Unloaded and made again on Loaded, and the visibility condition can hide the control or ask an
 * enclosing FoldableGroup to hide it.
 */
using TalsaLia.util;
using Microsoft.Win32;
using TalsaLia.component.data.provider;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TalsaLia.component.data
{
    /// <summary>
    /// Interaction logic for DataNumberSliderComponent.xaml
    /// </summary>
    public partial class DataNumberSliderComponent : UserControl, DataComponent
    {

        /// <summary>
        /// Raised after every slider or text box change, including ones made by setValue while
        /// updating is set, so listeners also see values that came from the provider.
        /// </summary>
        public event EventHandler ValueChange;

        private string communicationName;
        private IDataProvider communicationProvider;

        /// <summary>
        /// These record which provider events this control subscribed to, so OnUnloaded and
        /// OnLoaded can drop and restore just those.
        /// </summary>
        private bool communicationValueAvailableRegistered;
        private bool communicationValueChangeRegistered;

        private string visibilityCondition = "";
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// The range used by setValue for clamping; the constructor replaces the int.MaxValue start
        /// with 0..100, and CommunicationName replaces it with the provider's range.
        /// </summary>
        private int minValue;
        private int maxValue = int.MaxValue;

        /// <summary>
        /// True while this code changes the slider itself; OnSliderValueChanged and
        /// OnTextBoxValueChange then skip the provider write but still raise ValueChange.
        /// </summary>
        private bool updating;

        public DataNumberSliderComponent()
        {
            // Any slider change raised while the XAML loads finds updating set and is not
            // forwarded to the provider.
            updating = true;
            InitializeComponent();
            updating = false;

            CommunicationMinValue = 0;
            CommunicationMaxValue = 100;

            // Non-empty placeholders give both controls a tooltip to open; OnToolTipOpening then
            // replaces them with the provider's text.
            value.setToolTip(" ", "", "");
            slider.ToolTip = " ";

            AlternameResourceName = "";

            // One-shot: OnLoaded reads the value once and then clears this, so later loads rely on
            // the provider events alone.
            AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;

            // Until CommunicationProviderName is set, the value is bound on the "default"
            // provider.
            this.communicationProvider = DataProvider.getProvider("default");

            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// OnUnloaded removes the provider subscriptions, so they are added again on every load, as
        /// the flags record. A setter may have added one already, so each is removed before it is
        /// added and one subscription stays.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (communicationValueAvailableRegistered)
            {
                communicationProvider.ValueAvailable -= OnSystemConfiguration;
                communicationProvider.ValueAvailable += OnSystemConfiguration;
            }
            if (communicationValueChangeRegistered)
            {
                communicationProvider.ValueChange -= OnSystemConfiguration;
                communicationProvider.ValueChange += OnSystemConfiguration;
            }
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
                communicationProvider.ValueAvailable -= OnSystemConfiguration;
            }
            if (communicationValueChangeRegistered)
            {
                communicationProvider.ValueChange -= OnSystemConfiguration;
            }
        }

        void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider holds a double, so the cast truncates: 42.7 is shown and written as 42.
            this.value.setValue((int)slider.Value);

            if (this.CommunicationName != null && this.CommunicationName != "" && !this.updating)
            {

                this.communicationProvider.setValue(this.CommunicationName, getValue());
            }
            fireValueChange();
        }

        void OnTextBoxValueChange(object sender, EventArgs e)
        {
            // Assigning slider.Value raises OnSliderValueChanged when the value differs, which
            // then writes to the provider and raises ValueChange, so this handler only does that
            // when the slider kept its value.
            double sliderValue = this.slider.Value;
            this.slider.Value = this.value.getValue();
            if (this.slider.Value != sliderValue)
            {
                return;
            }

            if (this.CommunicationName != null && this.CommunicationName != "" && !this.updating)
            {

                this.communicationProvider.setValue(this.CommunicationName, getValue());
            }
            fireValueChange();
        }


        /// <summary>
        /// The callback copies the new value into the label. WPF only calls it when the value
        /// changes, so the "def" default never reaches the label.
        /// </summary>
        public static readonly DependencyProperty InputNameProperty =
            DependencyProperty.RegisterAttached("InputName", typeof(string), typeof(DataNumberSliderComponent),
            new FrameworkPropertyMetadata("def", new PropertyChangedCallback(OnInputNameChanged)));

        private static void OnInputNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DataNumberSliderComponent component = (DataNumberSliderComponent)source;
            component.InputName = (String)e.NewValue;
        }

        public string InputName
        {
            get
            {
                return inputName.Content.ToString();
            }
            set
            {
                inputName.Content = value;
            }
        }
        public String Unit
        {
            get
            {
                return value.Unit;
            }
            set
            {
                this.value.Unit = value;
            }
        }

        public String CommunicationProviderName
        {
            set
            {
                // Set after the name, the new provider takes over: the old one's handlers are
                // removed and the name is bound again, with the new provider's range.
                if (communicationProvider != null)
                {
                    OnUnloaded(this, null);
                }
                communicationProvider = DataProvider.getProvider(value);
                CommunicationName = communicationName;
            }
            // Returns "default" when no provider is set; otherwise it returns the name the
            // provider reports.
            get
            {
                String result = "default";
                if (communicationProvider != null)
                {
                    result = communicationProvider.getCommunicationProviderName();
                }
                return result;
            }
        }

        public string CommunicationName
        {
            get
            {
                return communicationName;
            }
            set
            {
                // Changing Minimum or Maximum lets WPF coerce the slider value, which raises
                // ValueChanged. updating keeps that from writing to the provider. The range and
                // subscriptions come from whichever provider is current.
                updating = true;
                communicationName = value;
                if (communicationName != null && communicationName != "")
                {
                    if (communicationProvider != null)
                    {
                        int min = (int)communicationProvider.getMinValue(communicationName);
                        int max = (int)communicationProvider.getMaxValue(communicationName);

                        minValue = min;
                        maxValue = max;

                        this.value.MinValue = min;
                        this.value.MaxValue = max;

                        slider.Minimum = min;
                        slider.Maximum = max;

                        communicationProvider.ValueAvailable -= OnSystemConfiguration;
                        communicationProvider.ValueAvailable += OnSystemConfiguration;
                        communicationValueAvailableRegistered = true;

                        // Runs the condition setter again now that the name is known, so the
                        // ValueChange subscription and visibility use the current provider.
                        VisibilityCondition = visibilityCondition;
                    }
                }
                updating = false;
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
                visibilityConditionCalculation.setCondition(value);
                // The ValueChange subscription is made only when both the condition and the name
                // are non-empty; clearing the condition later keeps an existing subscription in
                // place.
                if (visibilityCondition != "" && communicationName != null && communicationName != "")
                {
                    if (communicationProvider != null)
                    {
                        registerValueChange();
                    }
                }
                setVisible(getVisibilityConditionResult());
            }
        }

        public bool getVisibilityConditionResult()
        {
            // Evaluated against the current provider; internal_updateValue and the
            // VisibilityCondition setter pass the result to setVisible.
            return visibilityConditionCalculation.calculate(communicationProvider, true);
        }

        public void registerValueChange()
        {
            // Removing before adding leaves exactly one handler, however often this is called; the
            // flag lets OnLoaded restore it after an unload.
            communicationProvider.ValueChange -= OnSystemConfiguration;
            communicationProvider.ValueChange += OnSystemConfiguration;
            communicationValueChangeRegistered = true;
        }
        public void unregisterValueChange()
        {
            communicationProvider.ValueChange -= OnSystemConfiguration;
            communicationValueChangeRegistered = false;
        }
        public void unregisterValueAvailable()
        {
            communicationProvider.ValueAvailable -= OnSystemConfiguration;
            communicationValueAvailableRegistered = false;
        }

        void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (communicationName != null && communicationName != "")
            {
                try
                {
                    int min = (int)communicationProvider.getMinValue(communicationName);
                    int max = (int)communicationProvider.getMaxValue(communicationName);
                    minValue = min;
                    maxValue = max;

                    value.MinValue = min;
                    value.MaxValue = max;

                    // A narrower range coerces the slider value; updating keeps that from being
                    // written to the provider, as in the CommunicationName setter.
                    updating = true;
                    slider.Minimum = min;
                    slider.Maximum = max;
                    updating = false;

                    // Range and default are always read under communicationName;
                    // AlternameResourceName changes only which description and name are shown.
                    long defaultValue = communicationProvider.getDefaultValue(communicationName);

                    // For "servo" input the figures are halved for display only, after the slider
                    // got the raw range: 0..200 with default 90 shows 0..100 and 45, and integer
                    // division turns 7 into 3.
                    if (InputType == "servo")
                    {
                        min = min / 2;
                        max = max / 2;
                        defaultValue = defaultValue / 2;
                    }

                    string unit = "";
                    if (this.Unit != null && this.Unit != "")
                    {
                        // The unit gets a trailing space and follows the number directly, so 90
                        // with unit "mm" reads "90mm ".
                        unit = this.Unit + " ";
                    }

                    string resourceName = communicationName;
                    if (this.AlternameResourceName != "")
                    {
                        resourceName = this.AlternameResourceName;
                    }
                    string description = communicationProvider.getDescription(resourceName);
                    string name = communicationProvider.getName(resourceName);
                    // Two lines joined by "\r": the default value, then the range as min..max,
                    // each followed by the unit.
                    string footer = VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + defaultValue + unit + "\r" +
                        VALLATECControlManager.getText("TOOLTIP_RANGE") + " " + min + ".." + max + unit;
                    if (description == "")
                    {
                        description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                    }
                    value.setToolTip(description, name, footer);
                    slider.ToolTip = UITool.createTooltip(description, name, footer, 220);
                }
                catch (Exception)
                {
                    // If a provider call above throws, the tooltip is rebuilt from the description
                    // and name alone, without the default and range line.
                    string resourceName = communicationName;
                    if (this.AlternameResourceName != "")
                    {
                        resourceName = this.AlternameResourceName;
                    }
                    string description = communicationProvider.getDescription(resourceName);
                    if (description == "")
                    {
                        description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                    }
                    value.setToolTip(description, communicationProvider.getName(resourceName), "");
                    slider.ToolTip = UITool.createTooltip(description, communicationProvider.getName(resourceName), "", 220);
                }
            }
        }

        /// <summary>
        /// Both ValueAvailable and ValueChange lead here, so either event reloads the value and
        /// reevaluates visibility.
        /// </summary>
        void OnSystemConfiguration(object sender, EventArgs e)
        {
            updateValue();
        }

        public void fireValueChange()
        {
            if (ValueChange != null)
            {
                ValueChange(this, new EventArgs());
            }
        }

        void internal_updateValue()
        {
            // setValue clamps the provider's value and sets updating, so loading it does not write
            // it back to the provider.
            if (this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null)
            {
                setValue((int)communicationProvider.getValue(communicationName));
            }
            // Visibility is recomputed even when no name is bound.
            setVisible(getVisibilityConditionResult());
        }

        public void updateValue()
        {
            // Provider events may arrive off the UI thread. There the update is queued with
            // BeginInvoke, so it runs later and this method returns before the value is shown.
            if (Dispatcher.CheckAccess())
            {
                internal_updateValue();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    internal_updateValue();
                }));
            }
        }

        public int CommunicationValue
        {
            get
            {
                return getValue();
            }
            set
            {
                this.setValue(value);
            }
        }

        public int CommunicationMinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                // Narrowing the range can make WPF coerce the slider value, and updating keeps
                // that coerced value from reaching the provider. No check keeps the minimum at or
                // below the maximum.
                updating = true;
                minValue = value;
                slider.Minimum = value;
                this.value.MinValue = value;
                updating = false;
            }
        }
        public int CommunicationMaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                updating = true;
                maxValue = value;
                slider.Maximum = value;
                this.value.MaxValue = value;
                updating = false;
            }
        }

        public bool AutoUpdateOnLoad { get; set; }

        public string AlternameResourceName { get; set; }


        public int getValue()
        {
            // Truncates the slider's double toward zero.
            return (int)slider.Value;
        }

        public void setValue(int value)
        {
            // Clamps to the stored range before showing: with 0..100, 150 becomes 100 and -5
            // becomes 0.
            if (value < minValue)
            {
                value = minValue;
            }
            if (value > maxValue)
            {
                value = maxValue;
            }

            updating = true;
            // updating stays set through the slider assignment, so the ValueChanged it raises
            // refreshes the text box and fires ValueChange without a provider write.
            this.value.setValue(value);
            slider.Value = value;
            updating = false;
        }

        public string InputType
        {
            get
            {
                return value.InputType;
            }
            set
            {
                this.value.InputType = value;
            }
        }

        public double EditWidth
        {
            get
            {
                return value.Width;
            }
            set
            {
                // Sets the width of the number box only, not of the whole control.
                this.value.Width = value;
            }
        }

        public void setVisible(bool visible)
        {
            // Inside a FoldableGroup, that group is asked to show or hide this control; otherwise
            // the control is collapsed and takes no layout space.
            FoldableGroup parent = UITool.findParent<FoldableGroup>(this);
            if (parent != null)
            {
                parent.setVisible(this, visible);
            }
            else
            {
                Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
