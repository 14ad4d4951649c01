/*
 * Test double for IDataProvider that serves values from a public dictionary. The minimum, maximum,
 * default, description and item name are the same fixed answers for every name.
 */
using System;
using System.Collections.Generic;
using TalsaLia.component.data.provider;

namespace Tests
{
    /// <summary>
    /// The application's part: a provider that holds its values in memory.
    /// </summary>
    public class TestDataProvider : IDataProvider
    {
        /// <summary>
        /// Public so tests can seed values directly. getValue uses the Dictionary indexer, so
        /// reading a name that was never set throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, long> values = new Dictionary<string, long>();

        /// <summary>
        /// Neither event is raised anywhere in this class.
        /// </summary>
        public event EventHandler ValueAvailable;
        public event EventHandler ValueChange;

        public string getCommunicationProviderName() { return "test"; }
        public long getValue(string name) { return values[name]; }
        public void setValue(string name, long value) { values[name] = value; }
        /// <summary>
        /// Every name reports the range 0 to 100, whatever value was stored.
        /// </summary>
        public long getMinValue(string name) { return 0; }
        public long getMaxValue(string name) { return 100; }
        public long getDefaultValue(string name) { return 0; }
        public string getDescription(string name) { return ""; }
        public string getName(string name) { return name; }
        public string getItemName(string basename, int itemid) { return ""; }
    }
}
