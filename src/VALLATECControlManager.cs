using System;
using System.Windows;

namespace TalsaLia
{
    /// <summary>
    /// Settings and texts shared by all controls and dialogs of the library.
    /// </summary>
    public class VALLATECControlManager
    {
        /// <summary>
        /// Scale of the dialogs and of the tooltip and menu fonts, set by the application.
        /// </summary>
        public static double SCALE = 1.0;

        /// <summary>
        /// Whether a data component reads its value from the provider when it is first loaded.
        /// </summary>
        public static bool AUTOUPDATE_ONLOAD = true;

        /// <summary>
        /// The library's texts, from Texts.xaml. The dialogs merge them into their resources.
        /// </summary>
        public static ResourceDictionary RESOURCES = (ResourceDictionary)Application.LoadComponent(
            new Uri("/" + typeof(VALLATECControlManager).Assembly.GetName().Name + ";component/Texts.xaml", UriKind.Relative));

        /// <summary>
        /// The text under that key, "" when there is none.
        /// </summary>
        public static string getText(string id)
        {
            string result = "";
            if (RESOURCES.Contains(id))
            {
                result = RESOURCES[id].ToString();
            }
            return result;
        }
    }
}
