using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TalsaLia.util;

namespace TalsaLia.component
{
    /// <summary>
    /// A field for a whole number between MinValue and MaxValue, with its unit after it. What the
    /// user types is taken on Enter and when the field loses the focus: text that is no number
    /// puts the last value back, a number outside the limits is clamped, and a new value raises
    /// ValueChange. The control's Background shows as a thin border around the field.
    /// </summary>
    public class NumberBox : UserControl
    {
        private TextBox textBox = new TextBox();
        private TextBlock unitText = new TextBlock();
        private Border field = new Border();
        private int value;
        private string inputType = "";

        /// <summary>
        /// Raised when the user has entered a new value.
        /// </summary>
        public event EventHandler ValueChange;

        /// <summary>
        /// Raised when the tooltip is about to open, so that its owner can refill the text first.
        /// </summary>
        public event ToolTipEventHandler ToolTipSetup;

        public NumberBox()
        {
            this.MinValue = 0;
            this.MaxValue = int.MaxValue;

            this.textBox.BorderThickness = new Thickness(0);
            this.textBox.Background = Brushes.Transparent;
            this.textBox.MinWidth = 40;
            this.textBox.TextAlignment = TextAlignment.Right;
            this.textBox.VerticalContentAlignment = VerticalAlignment.Center;
            this.textBox.PreviewKeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            this.textBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.OnLostKeyboardFocus);
            this.unitText.Margin = new Thickness(2, 0, 4, 0);
            this.unitText.VerticalAlignment = VerticalAlignment.Center;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(this.unitText, Dock.Right);
            panel.Children.Add(this.unitText);
            panel.Children.Add(this.textBox);
            this.field.Background = Brushes.White;
            this.field.Child = panel;
            this.Content = this.field;
            this.Padding = new Thickness(1);
            this.Background = Brushes.Gray;

            this.ToolTipOpening += new ToolTipEventHandler(this.OnToolTipOpening);
            this.showValue();
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        /// <summary>
        /// "servo": the value is twice the shown percentage, so the field shows the value halved
        /// and stores an entry doubled. Any other type shows the value as it is.
        /// </summary>
        public string InputType
        {
            get { return this.inputType; }
            set
            {
                this.inputType = value;
                this.showValue();
            }
        }

        /// <summary>
        /// The unit shown after the number.
        /// </summary>
        public string Unit
        {
            get { return this.unitText.Text; }
            set { this.unitText.Text = value; }
        }

        /// <summary>
        /// The background of the field itself.
        /// </summary>
        public Brush NumberBackground
        {
            get { return this.field.Background; }
            set { this.field.Background = value; }
        }

        public int getValue()
        {
            return this.value;
        }

        /// <summary>
        /// Shows the value as it is given; it raises no event.
        /// </summary>
        public void setValue(int value)
        {
            this.value = value;
            this.showValue();
        }

        /// <summary>
        /// Sets the tooltip that UITool.createTooltip builds from the three texts.
        /// </summary>
        public void setToolTip(string text, string header, string footer)
        {
            this.ToolTip = UITool.createTooltip(text, header, footer);
        }

        /// <summary>
        /// The text that the field shows for a value.
        /// </summary>
        protected virtual string convertToDisplay(int value)
        {
            return (this.InputType == "servo" ? value / 2 : value).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads the value from the field's text; false when the text is no number.
        /// </summary>
        protected virtual bool convertFromDisplay(string text, out long value)
        {
            bool result = long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
            if (this.InputType == "servo")
            {
                value *= 2;
            }
            return result;
        }

        /// <summary>
        /// Takes a value from the user: clamps it to MinValue..MaxValue, shows it and raises
        /// ValueChange when it differs from the last value.
        /// </summary>
        protected void enterValue(long entered)
        {
            int clamped = (int)Math.Max(this.MinValue, Math.Min(this.MaxValue, entered));
            bool changed = clamped != this.value;
            this.setValue(clamped);
            if (changed && this.ValueChange != null)
            {
                this.ValueChange(this, EventArgs.Empty);
            }
        }

        private void showValue()
        {
            this.textBox.Text = this.convertToDisplay(this.value);
        }

        private void takeText()
        {
            long entered;
            if (this.textBox.Text == this.convertToDisplay(this.value))
            {
                // The text still shows the value: nothing was entered.
                return;
            }
            if (this.convertFromDisplay(this.textBox.Text, out entered))
            {
                this.enterValue(entered);
            }
            else
            {
                this.showValue();
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.takeText();
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.takeText();
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (this.ToolTipSetup != null)
            {
                this.ToolTipSetup(this, e);
            }
        }
    }
}
