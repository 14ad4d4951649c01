using System.Collections.Generic;

namespace TalsaLia.component.data.provider
{
    /// <summary>
    /// The data providers by name. The data components ask for "default" when they are made, so
    /// the application sets that one before it builds them.
    /// </summary>
    public class DataProvider
    {
        private static Dictionary<string, IDataProvider> providers = new Dictionary<string, IDataProvider>();

        /// <summary>
        /// The provider set under that name, or null.
        /// </summary>
        public static IDataProvider getProvider(string name)
        {
            IDataProvider result = null;
            if (name != null)
            {
                providers.TryGetValue(name, out result);
            }
            return result;
        }

        public static void setProvider(string name, IDataProvider provider)
        {
            providers[name] = provider;
        }
    }
}
