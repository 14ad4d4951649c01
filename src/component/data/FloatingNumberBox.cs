using System;
using System.Globalization;
using System.Windows.Input;

namespace TalsaLia.component.data
{
    /// <summary>
    /// A NumberBox whose "servo" values show as a percentage with its half step, such as "100.5",
    /// and whose shown number steps with the Up and Down keys.
    /// </summary>
    public class FloatingNumberBox : NumberBox
    {
        public FloatingNumberBox()
        {
            this.SingleStepIncrement = 1;
            this.AutoStepIncrement = 1;
            this.PreviewKeyDown += new KeyEventHandler(this.OnStepKey);
        }

        /// <summary>
        /// The step of one press of Up or Down, in shown units.
        /// </summary>
        public double SingleStepIncrement { get; set; }

        /// <summary>
        /// The step while Up or Down is held and repeats, in shown units.
        /// </summary>
        public double AutoStepIncrement { get; set; }

        /// <summary>
        /// "servo" shows the half of the value with its fraction, in the current culture; any other
        /// type shows the value as it is.
        /// </summary>
        public static string convertToDisplayString(long value, string inputType)
        {
            if (inputType == "servo")
            {
                return (value / 2.0).ToString(CultureInfo.CurrentCulture);
            }
            return value.ToString(CultureInfo.CurrentCulture);
        }

        protected override string convertToDisplay(int value)
        {
            return convertToDisplayString(value, this.InputType);
        }

        protected override bool convertFromDisplay(string text, out long value)
        {
            double shown;
            bool result = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out shown);
            value = this.convertFromShown(shown);
            return result;
        }

        /// <summary>
        /// The value of a shown number, rounded to a whole value.
        /// </summary>
        private long convertFromShown(double shown)
        {
            return (long)Math.Round(this.InputType == "servo" ? shown * 2 : shown, MidpointRounding.AwayFromZero);
        }

        private void OnStepKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                double step = e.IsRepeat ? this.AutoStepIncrement : this.SingleStepIncrement;
                double shown = this.InputType == "servo" ? this.getValue() / 2.0 : this.getValue();
                this.enterValue(this.convertFromShown(e.Key == Key.Up ? shown + step : shown - step));
                e.Handled = true;
            }
        }
    }
}
