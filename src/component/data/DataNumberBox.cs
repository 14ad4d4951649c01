using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TalsaLia.util;
using TalsaLia.component.data.provider;

namespace TalsaLia.component.data
{
    /// <summary>
    /// A number box bound to a communication object of a data provider.
    /// </summary>
    public class DataNumberBox : NumberBox, DataComponent
    {
        // ************************************************************************
        //
        // Attributes
        //
        // ************************************************************************

        private string visibilityCondition = "";

        /// <summary>
        /// Is the dependency object visible in the oblect tree?
        /// </summary>
        private DataVisibilityCondition visibilityConditionCalculation = new DataVisibilityCondition();

        /// <summary>
        /// Object path of the number. It is also the key for its limits, default, description and
        /// name.
        /// </summary>
        private string communicationName;

        /// <summary>
        /// Starts as the "default" provider. Handlers attach to the provider that is current when
        /// CommunicationName is set; a provider set later takes them over.
        /// </summary>
        private IDataProvider communicationProvider;
        
        // ************************************************************************
        //
        // Constructor
        //
        // ************************************************************************


        /// <summary>
        /// Constructor.
        /// </summary>
        public DataNumberBox()
        {
            this.ValueChange += new EventHandler(this.OnValueChange);
            // OnToolTipOpening fills in the text each time the base NumberBox asks for it.
            this.ToolTipSetup += new ToolTipEventHandler(this.OnToolTipOpening);
            // Non-empty placeholder until the real text is first built.
            this.setToolTip(" ", "", "");
            this.communicationProvider = DataProvider.getProvider("default");
        }

        // ************************************************************************
        //
        // Properties
        //
        // ************************************************************************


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
                    this.unregisterValueAvailable();
                    this.unregisterValueChange();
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
                // A null or empty name, or no provider, leaves the box unbound with its own
                // limits.
                if (this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
                {
                    // set min, max, stepsize, etc .. from the resource file
                    this.MinValue = (int)this.communicationProvider.getMinValue(this.communicationName);
                    // Limits must fit in an int; the cast keeps only the low 32 bits of a larger
                    // value.
                    this.MaxValue = (int)this.communicationProvider.getMaxValue(this.communicationName);

                    // This class keeps no flag and has no Loaded or Unloaded handling, so this
                    // subscription lasts until unregisterValueAvailable is called.
                    this.communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
                    this.communicationProvider.ValueAvailable += new EventHandler(this.OnSystemConfiguration);
                    // Re-applies the stored condition, whose setter registers the change handler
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
        }

        /// <summary>
        /// Disable the valueChange event handler for the specified communication object.
        /// <para>
        /// Called from the enclosing folding group when no components are visible.
        /// </para>
        /// </summary>
        public void unregisterValueChange()
        {
            this.communicationProvider.ValueChange -= new EventHandler(this.OnSystemConfiguration);
        }
        public void unregisterValueAvailable()
        {
            communicationProvider.ValueAvailable -= new EventHandler(this.OnSystemConfiguration);
        }
        // ************************************************************************
        //
        // private functions
        //
        // ************************************************************************


        /// <summary>
        /// Sets the tool tip text for both of the on-screen works.
        /// Show the minimum, maximum and starteup value of the communication object.
        /// </summary>
        /// <param name="sender">Dummy.</param>
        /// <param name="e">Dummy.</param>
        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Without a name the tooltip keeps its last text.
            if (this.communicationName != null && this.communicationName != "")
            {
                // give the number box the min..max and default values
                long minValue = (int)this.communicationProvider.getMinValue(this.communicationName);
                long maxValue = (int)this.communicationProvider.getMaxValue(this.communicationName);
                // Limits are refreshed on each opening, so a range changed in the provider reaches
                // the box the next time the tooltip opens.
                this.MinValue = (int)minValue;
                this.MaxValue = (int)maxValue;

                long defaultValue = this.communicationProvider.getDefaultValue(this.communicationName);
                // Only the tooltip numbers are halved; the box keeps the raw limits set above. For
                // example, min 0, max 200 and default 100 show as 0..100 and 50. Integer division
                // truncates toward zero, so 201 shows as 100.
                if (this.InputType == "servo")
                {
                    // velocity and acceleration are inidcated ie " 100%", but min, max, and default gets composed of
                    // percent + fraction
                    minValue /= 2;
                    maxValue /= 2;
                    defaultValue /= 2;
                }

                string description = this.communicationProvider.getDescription(this.communicationName);
                if (description == "")
                {
                    description = VALLATECControlManager.getText("TOOLTIP_MISSING");
                }
                // No unit and no alternate name are used here. Description and name are looked up
                // under the object path.
                this.setToolTip(description, this.communicationProvider.getName(this.communicationName),
                        VALLATECControlManager.getText("TOOLTIP_DEFAULT") + " " + defaultValue + "\r" +
                        VALLATECControlManager.getText("TOOLTIP_RANGE") + " " + minValue + ".." + maxValue);
            }
        }

        /// <summary>
        /// Respond to the "configuration changed" event.
        /// </summary>
        /// <param name="sender">Dummy-</param>
        /// <param name="e">Dummy.</param>
        private void OnSystemConfiguration(Object sender, EventArgs e)
        {
            this.updateValue();
        }

        /// <summary>
        /// Update the visibility on the current text, if dependent from values
        /// on the development unit.
        /// </summary>
        private void internal_updateValue()
        {
            // Without a bound name only the visibility is refreshed.
            if (this.communicationName != null && this.communicationName != "" && this.communicationProvider != null)
            {
                this.setValue((int)this.communicationProvider.getValue(this.CommunicationName));
            }
            this.setVisible(this.getVisibilityConditionResult());
        }

        /// <summary>
        /// Update the number of the required communication object.
        /// Puts yourself in the queue of the dispatcher and works as soon as possible.
        /// </summary>
        public void updateValue()
        {
            // Provider events may arrive on another thread, and the box may only be changed by its
            // owner thread. On that thread the update runs at once; elsewhere it is queued and
            // runs after this call returns.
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
        private void OnValueChange(Object sender, EventArgs e)
        {
            if (this.CommunicationName != null && this.CommunicationName != "")
            {
                this.communicationProvider.setValue(this.CommunicationName, this.getValue());
            }
            this.fireValueChange();
        }

        /// <summary>
        /// Sets this DataComponent as visible or hidden.
        /// </summary>
        /// <param name="visible">If to show or hide this DataComponent.</param>
        public void setVisible(Boolean visible)
        {
            // Inside a FoldableGroup the group applies the change. Outside one, the box collapses
            // and frees its layout space.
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
            if (this.ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Collects events for value changes.
        /// </summary>
        private event EventHandler ValueChange;
    }
}
