/*
 * Shows three numeric inputs beside a point curve and keeps both in step with values held by an
 * IDataProvider under keys built from CommunicationName, such as "name.point1" to "name.point3".
 * Provider ValueAvailable and ValueChange events call updateValue, which copies provider values
 * into the boxes and the curve on the UI thread. A user edit in any box writes all three points
 * back to the provider and raises ValueChange. Flags record each provider subscription so
 * OnUnloaded can drop it and OnLoaded can restore it, and setting CommunicationProviderName moves
 * the subscriptions to the new provider. A visibility condition evaluated against the provider
 * shows or collapses the control, or passes that choice to an enclosing FoldableGroup.
 */
using TalsaLia.component.data.provider;
using TalsaLia.util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
namespace TalsaLia.component.data
{
    /// <summary>
    /// Interaction logic for DataPointCurve3Component.xaml
    /// </summary>
    public partial class DataPointCurve3Component : UserControl, DataComponent
    {
        public DataPointCurve3Component()
        {
            // Must run first: it creates the XAML-named parts (point1 to point3, pointcurve,
            // inputName) that the rest of the constructor uses.
            InitializeComponent();
            // One handler serves both events because SizeChangedEventArgs derives from
            // RoutedEventArgs, so the curve gets its width on first load and again on every
            // resize.
            Loaded += OnSizeChanged;
            SizeChanged += OnSizeChanged;
            // Sets only the curve's upper bound; the boxes keep their own limits until the
            // PointMaxValue property is set.
            pointcurve.PointMaxValue = 100;
            // Create numberbox array
            numberBoxes[0] = point1;
            numberBoxes[1] = point2;
            numberBoxes[2] = point3;
            // Register events
            for (int i = 0; i < numberBoxes.Length; i++)
            {
                // Any single edit reaches OnValueChange, which writes every point, not only the
                // edited one.
                numberBoxes[i].ValueChange += OnValueChange;
                numberBoxes[i].ToolTipSetup += new System.Windows.Controls.ToolTipEventHandler(OnToolTipOpening);
                // OnToolTipOpening replaces this text once a CommunicationName is set; without a
                // name the boxes keep it.
                numberBoxes[i].setToolTip(" ", "", "");
            }
            // Empty means OnToolTipOpening looks up descriptions and names under CommunicationName
            // itself.
            AlternameResourceName = "";
            // OnLoaded reads this flag and clears it after its one refresh.
            AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;
            // Register provider
            communicationProvider = DataProvider.getProvider("default");
            Unloaded += OnUnloaded;
            // Added after the OnSizeChanged handler in the constructor, so on Loaded the curve
            // width is set before OnLoaded runs.
            Loaded += OnLoaded;
        }
        /// <summary>
        /// Loaded can fire again after Unloaded, so the flags record which provider subscriptions
        /// to restore. A setter may have made one already, so each is removed before it is added
        /// and one subscription stays.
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
            if (communicationSmoothRegistered)
            {
                communicationProvider.ValueAvailable -= OnConfigurationChangeSmooth;
                communicationProvider.ValueAvailable += OnConfigurationChangeSmooth;
                communicationProvider.ValueChange -= OnConfigurationChangeSmooth;
                communicationProvider.ValueChange += OnConfigurationChangeSmooth;
            }
            // Update value only on load (not persistent value, just prevent when only user modify the property before load ends)
            if (AutoUpdateOnLoad)
            {
                // The flag is cleared right after the refresh, so a later Loaded, for example
                // after the control is moved in the tree, does not pull values again; provider
                // events keep it current instead.
                updateValue();
                AutoUpdateOnLoad = false;
            }
        }
        /// <summary>
        /// Removes handlers but leaves the flags set, so the next OnLoaded knows what to restore.
        /// The CommunicationProviderName setter also calls it, with null event args, to detach from
        /// the old provider.
        /// </summary>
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
            if (communicationSmoothRegistered)
            {
                communicationProvider.ValueAvailable -= OnConfigurationChangeSmooth;
                communicationProvider.ValueChange -= OnConfigurationChangeSmooth;
            }
        }
        /// <summary>
        /// Only the width follows the control; the curve's height is not changed here.
        /// </summary>
        private void OnSizeChanged(object sender, RoutedEventArgs e)
        {
            pointcurve.Width = this.ActualWidth;
        }
        #region Communication
        // Attributes
        IDataProvider communicationProvider;
        /// <summary>
        /// Base key for the point values: "curve" gives "curve.point1", "curve.point2" and
        /// "curve.point3".
        /// </summary>
        string communicationName;
        /// <summary>
        /// Set by the CommunicationName setter and cleared by unregisterValueAvailable; OnLoaded
        /// and OnUnloaded read it.
        /// </summary>
        bool communicationValueAvailableRegistered;
        /// <summary>
        /// Set by registerValueChange, which VisibilityCondition calls, and cleared by
        /// unregisterValueChange.
        /// </summary>
        bool communicationValueChangeRegistered;
        /// <summary>
        /// Provider key read as a flag: any nonzero value turns curve smoothing on, zero turns it
        /// off.
        /// </summary>
        string communicationNameSmooth;
        bool communicationSmoothRegistered;
        #endregion
        #region ComponentProperties
           // Attributes
        public static readonly DependencyProperty InputNameProperty = DependencyProperty.RegisterAttached("InputName", typeof(string), typeof(DataPointCurve3Component), new FrameworkPropertyMetadata("def", new PropertyChangedCallback(OnInputNameChanged)));
        /// <summary>
        /// The getter reads the label rather than the dependency property, so both return the same
        /// text only after the callback has run.
        /// </summary>
        public string InputName
        {
            get { return inputName.Content.ToString(); }
            set { inputName.Content = value;}
        }
        /// <summary>
        /// Copies a value set through the attached property, for example in XAML, into the label
        /// via the InputName setter.
        /// </summary>
        private static void OnInputNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DataPointCurve3Component ctrl = source as DataPointCurve3Component;
            ctrl.InputName = (string)e.NewValue;
        }
        #endregion
        #region Events
        /// <summary>
        /// Raised after a user edit has been written to the provider; updates coming from the
        /// provider do not raise it.
        /// </summary>
        public event EventHandler ValueChange;
        public string CommunicationProviderName
        {
            // Returns "default" when no provider is set, matching the provider chosen in the
            // constructor.
            get {
                string name = "default";
                if(communicationProvider != null)
                {
                    name = communicationProvider.getCommunicationProviderName();
                }
                return name;
            }
            // CommunicationName and CommunicationNameSmooth subscribe to whichever provider is
            // current. Set after them, the new provider takes over: the old one's handlers are
            // removed and the names are bound again.
            set
            {
                if (communicationProvider != null)
                {
                    // Detaches the handlers from the old provider; the flags stay set so the
                    // setters below and a later OnLoaded can subscribe again on the new one.
                    OnUnloaded(this, null);
                }
                // Provider name have changed so we must switch
                communicationProvider = DataProvider.getProvider(value);
                CommunicationName = communicationName;
                CommunicationNameSmooth = communicationNameSmooth;
            }
        }
        public string CommunicationName
        {
            get { return communicationName; }
            // A null or empty name is stored but leaves any existing subscription and flag
            // untouched.
            set {
                communicationName = value;
                if (communicationName != null && communicationName != "" && communicationProvider != null)
                {
                    communicationProvider.ValueAvailable -= OnSystemConfiguration;
                    // Removing before adding keeps exactly one subscription when the name is set
                    // more than once.
                    communicationProvider.ValueAvailable += OnSystemConfiguration;
                    communicationValueAvailableRegistered = true;
                    // Update visibility coniditon calculation received (see comment on CommunicationProviderName)
                    VisibilityCondition = visibilityCondition;
                }
            }
        }
        public string CommunicationNameSmooth
        {
            get { return communicationNameSmooth; }
            set
            {
                communicationNameSmooth = value;
                // Removed and cleared first, so a new name subscribes the smoothing handler once, and
                // a null or empty name leaves none and keeps OnLoaded from subscribing it.
                if (communicationSmoothRegistered && communicationProvider != null)
                {
                    communicationProvider.ValueAvailable -= OnConfigurationChangeSmooth;
                    communicationProvider.ValueChange -= OnConfigurationChangeSmooth;
                }
                communicationSmoothRegistered = false;
                if (communicationNameSmooth != null && communicationNameSmooth != "" && communicationProvider != null)
                {
                    // Both events drive smoothing, so the curve reacts to the first value and to
                    // every later change of the smoothing key.
                    communicationProvider.ValueAvailable += OnConfigurationChangeSmooth;
                    communicationProvider.ValueChange += OnConfigurationChangeSmooth;
                    communicationSmoothRegistered = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// An empty condition never subscribes ValueChange in the VisibilityCondition setter.
        /// </summary>
        private string visibilityCondition = "";
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        public string VisibilityCondition
        {
            get { return visibilityCondition; }
            set
            {
                // The condition is parsed into the calculator before the check, so the result
                // applied below always matches the new text.
                visibilityCondition = value;
                visibilityConditionCalculation.setCondition(value);
                // ValueChange is subscribed only when there is both a condition and a point name,
                // so provider changes run updateValue, which re-evaluates visibility. Setting an
                // empty condition later does not unsubscribe.
                if (visibilityCondition != "" &&  communicationName != null && communicationName != "" && communicationProvider != null)
                {
                    registerValueChange();
                }
                // Visibility is applied at once, not only on the next provider event.
                setVisible(getVisibilityConditionResult());
            }
        }

        public bool getVisibilityConditionResult()
        {
            // Evaluates the stored condition against whichever provider is current, so switching
            // providers changes the result without setting the condition again.
            return visibilityConditionCalculation.calculate(communicationProvider, true);
        }

        public void registerValueChange()
        {
            // Remove-then-add keeps one subscription even if this is called repeatedly; the flag
            // lets OnLoaded restore it after an unload.
            communicationProvider.ValueChange -= OnSystemConfiguration;
            communicationProvider.ValueChange += OnSystemConfiguration;
            communicationValueChangeRegistered = true;
        }
        public void unregisterValueChange()
        {
            communicationProvider.ValueChange -= OnSystemConfiguration;
            // Clearing the flag also stops OnLoaded from subscribing again.
            communicationValueChangeRegistered = false;
        }
        public void unregisterValueAvailable()
        {
            communicationProvider.ValueAvailable -= OnSystemConfiguration;
            communicationValueAvailableRegistered = false;
        }

        /// <summary>
        /// The array length sets how many points exist; every loop and the ".pointN" keys go up to
        /// numberBoxes.Length.
        /// </summary>
        private NumberBox[] numberBoxes = new NumberBox[3];
        private void OnToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            if (communicationName != null && communicationName != "")
            {
                int point = 1;
                // Finds which box opened the tooltip; if the sender is not found, point stays 1.
                for (int ctr = 0; ctr < numberBoxes.Length; ctr++)
                {
                    if (sender == numberBoxes[ctr])
                    {
                        point = ctr + 1;
                        break;
                    }
                }
                // The default value always comes from CommunicationName, even when
                // AlternameResourceName is set.
                long defaultValue = communicationProvider.getDefaultValue(communicationName + ".point" + point.ToString());
                string name = communicationName;
                if (AlternameResourceName != "")
                {
                    name = AlternameResourceName;
                }
                // Descriptions fall back in order: the point key (such as "name.point2"), then the
                // base name, then the TOOLTIP_MISSING text.
                string description = communicationProvider.getDescription(name + ".point" + point.ToString());
                if (description == "")
                {
                    description = communicationProvider.getDescription(name);
                    if (description == "")
                    {
                        description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                    }
                }

                for (int ctr = 0; ctr < numberBoxes.Length; ctr++)
                {
                    // Every box receives the tooltip of the hovered point, so each box shows the
                    // text of the last point that was hovered until another box's tooltip opens.
                    numberBoxes[ctr].setToolTip(description , communicationProvider.getName(name + ".point" + point.ToString()), VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + defaultValue.ToString() + "\r");
                }
            }
        }
        private void OnConfigurationChangeSmooth(object sender, EventArgs e)
        {
            // Get smooth configuration
            if (CommunicationNameSmooth != null && CommunicationNameSmooth != "" && communicationProvider != null)
            {
                // A nonzero provider value enables smoothing; InvalidateVisual asks WPF to redraw
                // the curve with the new setting.
                pointcurve.Smooth = (communicationProvider.getValue(CommunicationNameSmooth) != 0);
                pointcurve.InvalidateVisual();
            }
        }
        private void OnSystemConfiguration(object sender, EventArgs e)
        {
            // Provider events can arrive on any thread, so they go through updateValue rather than
            // touching the controls directly.
            updateValue();
        }
        private void internal_updateValue()
        {
            // Get data from provider
            if (CommunicationName != null && CommunicationName != "" && communicationProvider != null)
            {
                for (int ctr = 1; ctr <= numberBoxes.Length; ctr++)
                {
                    // The provider value is cast to int before the box receives it; the curve is
                    // then fed from the box through getValue, so it shows what the box holds.
                    setValue(ctr, (int)communicationProvider.getValue(communicationName + ".point" + ctr.ToString()));
                    // Set point curve
                    pointcurve.setPoint(ctr - 1, getValue(ctr));
                }
                if (CommunicationNameSmooth != null)
                {
                    pointcurve.Smooth = (communicationProvider.getValue(CommunicationNameSmooth) != 0);
                    pointcurve.InvalidateVisual();
                }
            }
            // Runs even when no name is set, so visibility is refreshed on every update.
            setVisible(getVisibilityConditionResult());
        }
        public void updateValue()
        {
            if (this.Dispatcher.CheckAccess())
            {
                internal_updateValue();
            }
            else
            {
                // BeginInvoke only queues the work, so on a background thread this returns before
                // the controls have changed.
                this.Dispatcher.BeginInvoke(new Action(() => { internal_updateValue(); }));
            }
        }
        private void OnValueChange(object sender, EventArgs e)
        {
            if (CommunicationName != null && CommunicationName != "")
            {
                for (int ctr = 1; ctr <= numberBoxes.Length; ctr++)
                {
                    // All points are written on each edit, for example changing point 2 also
                    // writes the current values of points 1 and 3.
                    communicationProvider.setValue(CommunicationName + ".point" + ctr.ToString(), getValue(ctr));
                    // Set point curve
                    pointcurve.setPoint(ctr - 1, getValue(ctr));
                }
            }
            // Raised even when no CommunicationName is set and nothing was written to the
            // provider.
            fireValueChange();
        }
        public void fireValueChange()
        {
            if (ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// point is 1-based (1 to 3); 0 or 4 throws IndexOutOfRangeException.
        /// </summary>
        public int getValue(int point)
        {
            return numberBoxes[point - 1].getValue();
        }
        public void setValue(int point, int value)
        {
            numberBoxes[point - 1].setValue(value);
        }
        public int PointMinValue
        {
            // Reads the first box only; the setter keeps every box equal, so any box would give
            // the same value.
            get { return numberBoxes[0].MinValue; }
            set
            {
                // The curve and every box get the same bound, so the drawn scale matches what the
                // boxes accept.
                pointcurve.PointMinValue = value;
                for (int ctr = 0; ctr < numberBoxes.Length; ctr++)
                {
                    numberBoxes[ctr].MinValue = value;
                }
            }
        }
        public int PointMaxValue
        {
            get { return numberBoxes[0].MaxValue; }
            set
            {
                pointcurve.PointMaxValue = value;
                for (int ctr = 0; ctr < numberBoxes.Length; ctr++)
                {
                    numberBoxes[ctr].MaxValue = value;
                }
            }
        }
        public string Unit
        {
            get { return numberBoxes[0].Unit; }
            set
            {
                // Only the boxes show a unit; the curve is not changed.
                for (int ctr = 0; ctr < numberBoxes.Length; ctr++)
                {
                    numberBoxes[ctr].Unit = value;
                }
            }
        }

        public void setVisible(bool visible)
        {
            // Inside a FoldableGroup the group decides how this control is hidden; otherwise it
            // collapses, so it takes no layout space.
            FoldableGroup foldableParent = UITool.findParent<FoldableGroup>(this);
            if (foldableParent != null)
            {
                foldableParent.setVisible(this, visible);
            }
            else
            {
                this.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// True means the next OnLoaded refreshes from the provider once and then sets this back to
        /// false.
        /// </summary>
        public bool AutoUpdateOnLoad
        {
            get;
            set;
        }
        /// <summary>
        /// When not empty, tooltip descriptions and names are looked up under this key instead of
        /// CommunicationName; provider values and defaults still use CommunicationName.
        /// </summary>
        public string AlternameResourceName
        {
            get;
            set;
        }
    }
}
