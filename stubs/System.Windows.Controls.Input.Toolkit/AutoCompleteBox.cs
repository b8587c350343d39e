// Stand-in for the WPF toolkit's AutoCompleteBox, which no registry here serves: an editable
// ComboBox with the ItemsSource and two-way Text that MainWindow.xaml binds.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    /// <summary>
    /// As the user types, the drop-down offers the items that start with the typed text, case
    /// ignored; picking one sets Text. The text is never filled in by itself, because a search
    /// may be for part of a name. A selection that is cleared, by the filter or by a new
    /// ItemsSource, leaves Text as it is.
    /// </summary>
    public class AutoCompleteBox : ComboBox
    {
        public AutoCompleteBox()
        {
            this.IsEditable = true;
            this.IsTextSearchEnabled = false;
            this.StaysOpenOnEdit = true;
            this.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(this.OnTextChanged));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (this.SelectedItem != null) base.OnSelectionChanged(e);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string typed = this.Text ?? "";
            this.Items.Filter = item => item.ToString().StartsWith(typed, StringComparison.OrdinalIgnoreCase);
            this.IsDropDownOpen = this.IsKeyboardFocusWithin && typed.Length > 0 && !this.Items.IsEmpty && !typed.Equals(this.SelectedItem);
        }
    }
}
