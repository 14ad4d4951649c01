using System;

namespace TalsaLia.component.data.provider
{
    /// <summary>
    /// The values that the data components show and edit, each under its object path. The
    /// application that uses the library implements it and registers it with DataProvider.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// The name under which the provider is registered.
        /// </summary>
        string getCommunicationProviderName();

        long getValue(string name);
        void setValue(string name, long value);

        long getMinValue(string name);
        long getMaxValue(string name);
        long getDefaultValue(string name);

        /// <summary>
        /// The text of the tooltip, "" when there is none.
        /// </summary>
        string getDescription(string name);

        /// <summary>
        /// The display name, shown as the tooltip's header.
        /// </summary>
        string getName(string name);

        /// <summary>
        /// The name of item itemid of a selection, "" when there is none.
        /// </summary>
        string getItemName(string basename, int itemid);

        /// <summary>
        /// New values were loaded.
        /// </summary>
        event EventHandler ValueAvailable;

        /// <summary>
        /// A value changed.
        /// </summary>
        event EventHandler ValueChange;
    }
}
