/*
 * Builds a small WPF window whose controls read and write a lamp held in a MemoryDataProvider. The
 * provider is registered before any control is created, and each control is tied to it by an
 * object path such as "Lamp.brightness". A button opens a modal NumberInputWindow and, once it
 * closes with OK, shows the entered number in a MessageToast.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TalsaLia.component.data;
using TalsaLia.component.data.provider;
using TalsaLia.dialog;

namespace Example
{
    /// <summary>
    /// The application's data: a lamp whose values are held in memory.
    /// </summary>
    public class MemoryDataProvider : IDataProvider
    {
        /// <summary>
        /// Keyed by object path; the colour is kept as three keys under the "Lamp.color" prefix.
        /// </summary>
        private Dictionary<string, long> values = new Dictionary<string, long>
        {
            { "Lamp.brightness", 40 },
            { "Lamp.mode", 1 },
            { "Lamp.color.red", 255 },
            { "Lamp.color.green", 160 },
            { "Lamp.color.blue", 0 },
        };
        /// <summary>
        /// Indexed by the value of "Lamp.mode", so 0, 1 and 2 name the three modes.
        /// </summary>
        private string[] modes = { "Off", "On", "Blink" };

        public event EventHandler ValueAvailable;
        public event EventHandler ValueChange;

        public string getCommunicationProviderName() { return "default"; }

        /// <summary>
        /// A name that was never stored reads as 0 instead of throwing.
        /// </summary>
        public long getValue(string name) { return this.values.ContainsKey(name) ? this.values[name] : 0; }

        public void setValue(string name, long value)
        {
            // The indexer adds a new key or overwrites an old one. ValueChange is raised on every
            // call, even when the value is unchanged, and carries no name, so listeners must read
            // their values again.
            this.values[name] = value;
            if (this.ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }
        }

        public long getMinValue(string name) { return 0; }
        /// <summary>
        /// Brightness runs 0..100; every other path runs 0..255, with the minimum from getMinValue
        /// above.
        /// </summary>
        public long getMaxValue(string name) { return name == "Lamp.brightness" ? 100 : 255; }
        public long getDefaultValue(string name) { return name == "Lamp.brightness" ? 50 : 1; }
        /// <summary>
        /// Substring(5) drops the first five characters, so "Lamp.mode" gives "The mode of the
        /// lamp."
        /// </summary>
        public string getDescription(string name) { return "The " + name.Substring(5) + " of the lamp."; }
        public string getName(string name) { return name; }

        public string getItemName(string basename, int itemid)
        {
            // For example, "Lamp.mode" with item 2 gives "Blink"; item 3 or any other base name
            // gives "".
            return basename == "Lamp.mode" && itemid < this.modes.Length ? this.modes[itemid] : "";
        }
    }

    public class Program
    {
        /// <summary>
        /// WPF windows and controls need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application application = new Application();
            // The data components ask for "default" when they are made.
            DataProvider.setProvider("default", new MemoryDataProvider());

            DataNumberComponent brightness = new DataNumberComponent();
            brightness.InputName = "Brightness";
            brightness.Unit = "%";
            brightness.CommunicationName = "Lamp.brightness";

            DataSelectionComponent mode = new DataSelectionComponent();
            mode.InputName = "Mode";
            mode.CommunicationName = "Lamp.mode";
            mode.FillSelectionItems = "AUTO";

            // The colour, and with it its group, hides while the lamp is off.
            DataColorComponent color = new DataColorComponent();
            color.InputName = "Colour";
            color.CommunicationName = "Lamp.color";
            color.VisibilityCondition = "Lamp.mode != 0";
            FoldableGroup group = new FoldableGroup();
            group.Header = "Colour";
            group.Content = color;

            Button ask = new Button();
            ask.Content = "Ask for a number";

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            panel.Children.Add(brightness);
            panel.Children.Add(mode);
            panel.Children.Add(group);
            panel.Children.Add(ask);

            Window window = new Window();
            window.Title = "Example";
            window.Width = 400;
            // The width stays at 400 while the height follows the panel, including when the colour
            // group hides.
            window.SizeToContent = SizeToContent.Height;
            window.Content = panel;

            ask.Click += (sender, e) =>
            {
                NumberInputWindow input = new NumberInputWindow();
                // With an owner, the dialog stays above the main window and closes with it.
                input.Owner = window;
                input.Header = "Number";
                input.Content = "A number from 0 to 10:";
                input.Text = "Number";
                input.MinValue = 0;
                input.MaxValue = 10;
                // ShowDialog blocks until the dialog closes, so WasOK and Value are final when
                // read below.
                input.ShowDialog();
                if (input.WasOK)
                {
                    new MessageToast("You entered " + input.Value + ".", window).Show();
                }
            };

            // Shows the window and runs the message loop until the window closes.
            application.Run(window);
        }
    }
}
