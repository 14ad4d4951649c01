/*
 * Binds a drop-down list to one named integer value held by an IDataProvider, where each list item
 * pairs a key with display text. The list is filled from item names the provider supplies through
 * FillSelectionItems, or item by item through addItem. A user selection writes the selected key to
 * the provider. Provider events reselect the item whose key matches the provider's value, and a
 * value with no matching item raises UnknownValue. Subscriptions are dropped on Unloaded and
 * restored on Loaded, and a visibility condition can hide the control or ask an enclosing
 * FoldableGroup to hide it.
 */
using Microsoft.Win32;
using TalsaLia.component.data.provider;
using TalsaLia.util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TalsaLia.component.data
{
    /// <summary>
    /// Interaction logic for DataSelectionComponent.xaml
    /// </summary>
    public partial class DataSelectionComponent : UserControl, DataComponent
    {

        /// <summary>
        /// Raised after every selection change, including ones made by setValue, so listeners also
        /// see values that came from the provider.
        /// </summary>
        public event EventHandler ValueChange;

        private string communicationName;
        private IDataProvider communicationProvider;

        private bool communicationValueAvailableRegistered;
        private bool communicationValueChangeRegistered;

        private string visibilityCondition = "";
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// Set while setValue selects an item, so OnSelectionChange does not write that value back
        /// to the provider.
        /// </summary>
        private Boolean noevent;

        public DataSelectionComponent()
        {
            InitializeComponent();
            selector.SelectionChanged += OnSelectionChange;
            // A non-empty placeholder gives the list a tooltip to open; OnToolTipOpening replaces
            // it with the provider's text.
            selector.ToolTip = " ";

            AlternameResourceName = "";
            // One-shot: OnLoaded reads the value once and then clears this.
            AutoUpdateOnLoad = VALLATECControlManager.AUTOUPDATE_ONLOAD;

            this.communicationProvider = DataProvider.getProvider("default");

            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// OnUnloaded removes the provider subscriptions, so they are added again on every load.
        /// The flags record which ones were made. A setter may have added one already, so each is
        /// removed before it is added and one subscription stays.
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

        public static readonly DependencyProperty InputNameProperty =
            DependencyProperty.RegisterAttached("InputName", typeof(string), typeof(DataSelectionComponent),
            new FrameworkPropertyMetadata("def", new PropertyChangedCallback(OnInputNameChanged)));

        private static void OnInputNameChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DataSelectionComponent component = (DataSelectionComponent)source;
            component.InputName = (String)e.NewValue;
        }

        public string InputName
        {
            get
            {
                // Returns the label's current content as text.
                return inputName.Content.ToString();
            }
            set
            {
                inputName.Content = value;
            }
        }

        /// <summary>
        /// Fills the list from item names held by the provider. A value "name:list" adds only the
        /// listed ids, where the list holds ids and inclusive ranges, so "mode:0,2-4" adds 0, 2, 3
        /// and 4. Without a colon, ids are probed from 0 upward. "AUTO" as the name, alone or before
        /// the list, takes the base name from CommunicationName, so that must be set first. Nothing
        /// is added in the designer or for null or empty input.
        /// </summary>
        public String FillSelectionItems
        {
            get
            {
                // Always returns empty; the property only acts when it is set.
                return "";
            }
            set
            {
                if (value != null && value != "" && !UITool.isInDesigner)
                {
                    String baseName = value;
                    // The AUTO test ignores case, and "AUTO" is kept as the literal base name when
                    // CommunicationName is null or empty.
                    if (value.ToUpper() == "AUTO" && CommunicationName != null && CommunicationName != "")
                    {
                        baseName = CommunicationName;
                    }
                    if (baseName.Contains(":"))
                    {
                        String[] parts = baseName.Split(':');
                        // Exactly one colon is accepted, so "a:1:2" throws.
                        if (parts.Length != 2)
                        {
                            throw new Exception("Unknown format: " + baseName);
                        }
                        baseName = parts[0];
                        if (parts[0].ToUpper() == "AUTO" && CommunicationName != null && CommunicationName != "")
                        {
                            baseName = CommunicationName;
                        }

                        String[] ids = parts[1].Split(',');
                        foreach (String id in ids)
                        {

                            if (id.Contains("-"))
                            {
                                // "2-4" adds 2, 3 and 4, while "4-2" adds nothing because the loop
                                // condition fails at once. Since '-' marks a range, an id such as
                                // "-1" splits into an empty start that Convert.ToInt32 rejects.
                                String[] range = id.Split('-');
                                if (range.Length != 2)
                                {
                                    throw new Exception("Unknown format: " + id);
                                }
                                for (int itemId = Convert.ToInt32(range[0]); itemId <= Convert.ToInt32(range[1]); itemId++)
                                {
                                    addSelectionItem(baseName, itemId);
                                }
                            }
                            else
                            {
                                // Convert.ToInt32 throws on text that is not a number. Ids with no
                                // name at the provider are skipped, because addSelectionItem adds
                                // nothing for them.
                                addSelectionItem(baseName, Convert.ToInt32(id));
                            }
                        }
                    }
                    else
                    {
                        // Id 0 is tried before the loop and its result ignored, so probing goes on
                        // at 1 even without a 0 name. It stops at the first missing id from 1 up:
                        // names for 0, 1 and 3 add only 0 and 1.
                        int i = 0;
                        addSelectionItem(baseName, i);
                        i++;
                        // Items are appended to what the list already holds; clearItems empties
                        // it.
                        while (addSelectionItem(baseName, i))
                        {
                            i++;
                        }
                    }

                }
            }
        }

        bool addSelectionItem(String basename, int itemid)
        {
            if (!UITool.isInDesigner)
            {
                string name = "";
                try
                {
                    // Any exception from the provider is treated like an empty name, so the item
                    // is skipped and false returned.
                    name = communicationProvider.getItemName(basename, itemid);
                }
                catch { }
                if (name != "")
                {
                    addItem(itemid, name);
                    // True only when an item was added; the probing loop in FillSelectionItems
                    // stops on false.
                    return true;
                }
            }
            return false;
        }

        public String CommunicationProviderName
        {
            set
            {
                // Set after the name, the new provider takes over: the old one's handlers are
                // removed and the name is bound again.
                if (communicationProvider != null)
                {
                    OnUnloaded(this, null);
                }
                communicationProvider = DataProvider.getProvider(value);
                // Only the subscriptions move to the new provider; existing list items are not
                // reloaded.
                CommunicationName = communicationName;
            }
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
                // The subscription is made on whichever provider is current at this point.
                communicationName = value;
                if (communicationName != null && communicationName != "")
                {
                    if (communicationProvider != null)
                    {
                        communicationProvider.ValueAvailable -= OnSystemConfiguration;
                        communicationProvider.ValueAvailable += OnSystemConfiguration;
                        communicationValueAvailableRegistered = true;

                        // Runs the condition setter again now that the name is known, so the
                        // ValueChange subscription and visibility use the current provider.
                        VisibilityCondition = visibilityCondition;
                    }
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
            return visibilityConditionCalculation.calculate(communicationProvider, true);
        }
        public void registerValueChange()
        {
            // Removing before adding leaves exactly one handler; the flag lets OnLoaded restore it
            // after an unload.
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
                long defaultValue = communicationProvider.getDefaultValue(communicationName);

                string defaultText = "";
                // The first item whose key equals the provider's default supplies the text. If no
                // item matches, the default line shows no value.
                foreach (SelectionItem item in selector.Items)
                {
                    if (item.key == defaultValue)
                    {
                        defaultText = item.text;
                        break;
                    }
                }

                string description = "";
                string resourceName = communicationName;
                // AlternameResourceName changes only which description and name are shown; the
                // default is still read under communicationName.
                if (this.AlternameResourceName != "")
                {
                    resourceName = this.AlternameResourceName;
                }
                description = communicationProvider.getDescription(resourceName);

                if (description == "")
                {
                    description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                }
                selector.ToolTip = UITool.createTooltip(description, communicationProvider.getName(resourceName),
                    VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + defaultText, 220);

            }
        }

        void OnSelectionChange(object sender, EventArgs e)
        {
            if (CommunicationName != null && CommunicationName != "" && !noevent)
            {

                // The selected key is written as is; with nothing selected getValue gives 0, which
                // is written like any other key.
                communicationProvider.setValue(CommunicationName, getValue());
            }
            fireValueChange();
        }

        public void fireValueChange()
        {
            if (ValueChange != null)
            {
                ValueChange(this, new EventArgs());
            }
        }

        /// <summary>
        /// Both ValueAvailable and ValueChange lead here, so either event reselects from the
        /// provider and reevaluates visibility.
        /// </summary>
        void OnSystemConfiguration(object sender, EventArgs e)
        {
            updateValue();
        }

        void internal_updateValue()
        {
            if (this.CommunicationName != null && this.CommunicationName != "" && this.communicationProvider != null)
            {
                // setValue sets noevent, so selecting the provider's value does not write it back.
                setValue((int)communicationProvider.getValue(this.CommunicationName));
            }
            setVisible(getVisibilityConditionResult());
        }

        public void updateValue()
        {
            // Off the UI thread the update is queued with BeginInvoke, so it runs later and this
            // method returns first.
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

        public int SelectorWidth
        {
            get
            {
                return (int)selector.Width;
            }
            set
            {
                selector.Width = value;
            }
        }

        public bool AutoUpdateOnLoad { get; set; }

        public string AlternameResourceName { get; set; }


        public void clearItems()
        {
            selector.Items.Clear();
        }

        /// <summary>
        /// ToString returns text, so the list shows the text while key holds the value exchanged
        /// with the provider.
        /// </summary>
        private class SelectionItem
        {
            public long key;
            public String text;

            public override string ToString()
            {
                return text;
            }
        }
        public void addItem(long key, String text)
        {
            SelectionItem item = new SelectionItem();
            item.key = key;
            item.text = text;

            selector.Items.Add(item);
        }

        public int getItemCount()
        {
            return selector.Items.Count;
        }


        public int getValue()
        {
            if (selector.SelectedItem is SelectionItem)
            {
                // The key is stored as a long and narrowed to int for the provider; with no item
                // selected the result is 0.
                return (int)((SelectionItem)selector.SelectedItem).key;
            }
            else
            {
                return 0;
            }
        }

        public event EventHandler<UnknownValueEvent> UnknownValue;
        /// <summary>
        /// Carries the component and the value that matched no item, so a handler can react, for
        /// example by adding an item.
        /// </summary>
        public class UnknownValueEvent : System.EventArgs
        {
            public DataSelectionComponent source;
            public long value;
            public bool handeled;
        }

        public void setValue(int value)
        {
            // Changing SelectedIndex raises SelectionChanged right away. noevent is set while that
            // runs, so the provider is not written to, but ValueChange still fires.
            noevent = true;

            bool found = false;

            for (int i = 0; i < selector.Items.Count; i++)
            {
                // The search is linear and the first item with the key wins. Every item is cast to
                // SelectionItem, as addItem creates them.
                if (((SelectionItem)selector.Items[i]).key == value)
                {
                    selector.SelectedIndex = i;
                    found = true;
                    break;
                }
            }

            noevent = false;

            // No match leaves the current selection as it was. UnknownValue is raised only after
            // noevent is cleared, so a handler that changes the selection writes to the provider.
            if (!found && UnknownValue != null)
            {
                UnknownValueEvent e = new UnknownValueEvent()
                {
                    source = this,
                    value = value,
                    handeled = false
                };
                UnknownValue(this, e);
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
