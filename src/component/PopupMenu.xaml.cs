/*
 * Builds a popup menu of labels inside a WPF Popup and reports the key of the item the user picks.
 * A caller first hands over the Popup with setPopup, then fills the panel with items and
 * separators before calling open. addSeparator only sets a flag so the next label gets a 3-unit
 * top gap, and each other add method clears it. While the popup is open, MouseHook left and right
 * button presses close it when the pointer is not over this control, and the subscriptions are
 * removed on close.
 */
using TalsaLia.util;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace TalsaLia.component
{
    // chama o Clicked para cada item do menu selecionado, entao somente o evento de menuitem é utilizado
    public partial class PopupMenu : UserControl
    {
        /// <summary>
        /// Set only by addSeparator and cleared by every add method, so the gap applies to the next
        /// added element alone.
        /// </summary>
        private bool separator_added;
        /// <summary>
        /// Stays null until setPopup runs, and open and close use it directly.
        /// </summary>
        private Popup popup = null; //usado para fechar ao mudar o focus das telas
        public event EventHandler<MainMenuEventArgs> Clicked;

        public class MainMenuEventArgs : EventArgs
        {
            public string menuitem;
        }

        public PopupMenu()
        {
            this.InitializeComponent();
        }

        // para popups que sao contruidos externamente
        public void setPopup(Popup popup)
        {
            this.popup = popup;
            // These handlers tie the hook subscriptions and focus-based closing to the popup's own
            // open state.
            popup.LostFocus += new RoutedEventHandler(OnFocusLost);
            popup.Opened += OnOpened;
            popup.Closed += OnClosed;
        }

        public void open()
        {
            this.popup.IsOpen = true;
            // Focusing after opening means a later focus loss reaches OnFocusLost and closes the
            // menu.
            this.Focus();
        }

        public void close()
        {
            this.popup.IsOpen = false;
        }

        public void clearItems()
        {
            panel.Children.Clear();
        }

        public void addItem(string key, string text)
        {
            Label o = new Label();
            o.Tag = key;
            o.Content = text;
            // Scales from 12 by 1.2 and the scale factor, for example 14.4 at a scale of 1.
            o.FontSize = 12 * 1.2 * VALLATECControlManager.SCALE;
            o.Background = new SolidColorBrush(Colors.White);
            o.Margin = new Thickness(0, separator_added ? 3 : 0, 0, 0);
            o.MouseEnter += OnEnter;
            o.MouseLeave += OnLeave;
            o.MouseUp += OnMouseUp;

            this.panel.Children.Add(o);
            separator_added = false;
        }

        public void addSeparator()
        {
            this.separator_added = true;
        }

        public void addSeparatorBold()
        {
            Grid o = new Grid();
            o.Background = Brushes.Gray;
            o.Height = 6;
            this.panel.Children.Add(o);
            separator_added = false;
        }

        public void addSeparator(string text)
        {
            Label o = new Label();
            o.Content = text;
            o.FontSize = 12 * 1.2 * VALLATECControlManager.SCALE;
            o.FontWeight = FontWeights.Bold;
            o.Background = new SolidColorBrush(Color.FromRgb(200, 200, 200));
            o.Margin = new Thickness(0, separator_added ? 3 : 0, 0, 0);
            this.panel.Children.Add(o);
            separator_added = false;
        }

        public int getItemCount()
        {
            // Counts item labels, header labels and bold separator grids alike, while plain
            // addSeparator adds no child.
            return panel.Children.Count;
        }

        private void OnEnter(object sender, MouseEventArgs e)
        {
            Label o = sender as Label;
            o.Background = new SolidColorBrush(Color.FromRgb(230, 230, 230));
        }

        private void OnLeave(object sender, MouseEventArgs e)
        {
            Label o = sender as Label;
            o.Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Closes first, then passes the key stored in Tag by addItem, not the displayed text.
            close();
            if (this.Clicked != null)
            {
                MainMenuEventArgs n = new MainMenuEventArgs();
                n.menuitem = (sender as Label).Tag.ToString();
                this.Clicked(this, n);
            }
        }

        private void OnOpened(object sender, EventArgs e)
        {
            MouseHook.enable();
            // Paired with the removals in OnClosed so handlers don't pile up across repeated
            // openings.
            MouseHook.LeftMouseButtonDown += OnMouseClickHook;
            MouseHook.RightMouseButtonDown += OnMouseClickHook;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            MouseHook.LeftMouseButtonDown -= OnMouseClickHook;
            MouseHook.RightMouseButtonDown -= OnMouseClickHook;
            MouseHook.disable();
        }

        private void OnMouseClickHook(object sender, EventArgs e)
        {
            // A press while the pointer is over the menu is left to OnMouseUp on the item.
            if (!this.IsMouseOver)
            {
                this.close();
            }
        }

        private void OnFocusLost(object sender, RoutedEventArgs e)
        {
            close();
        }

    }
}
