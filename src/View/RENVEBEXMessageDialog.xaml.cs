using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RENVEBEX.View
{
    /// <summary>
    /// Shows a message of the engine with OK and Cancel, an icon and, when items are given, a
    /// combo box to choose one of them.
    /// </summary>
    public partial class RENVEBEXMessageDialog : Window
    {
        /// <summary>
        /// Index of the item chosen in the combo box
        /// </summary>
        public int DialogSelectIndex { get; set; }

        public RENVEBEXMessageDialog(string message, bool showOk, bool showCancel, string iconKey, List<string> items)
        {
            InitializeComponent();
            this.messageText.Text = message;
            this.OK.Visibility = showOk ? Visibility.Visible : Visibility.Collapsed;
            this.Cancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

            DataTemplate iconTemplate = iconKey == null ? null : this.TryFindResource(iconKey) as DataTemplate;
            if (iconTemplate != null)
            {
                this.icon.Content = iconKey;
                this.icon.ContentTemplate = iconTemplate;
            }

            if (items.Count > 0)
            {
                this.comboBox.ItemsSource = items;
                this.comboBox.SelectedIndex = 0;
            }
            else
            {
                this.comboBox.Visibility = Visibility.Collapsed;
            }
        }

        public RENVEBEXMessageDialog(string message, bool showOk, bool showCancel, List<string> items)
            : this(message, showOk, showCancel, null, items)
        {
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DialogSelectIndex = this.comboBox.SelectedIndex;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
