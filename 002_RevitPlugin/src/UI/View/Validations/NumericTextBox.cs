/*
 * A TextBox that blocks typed text unless it is all digits. It sets the DataContext
 * SaveOptionsViewModel's IslabelVisible to Visible on rejection and Hidden on accepted input.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RevitPlugin.UI.ViewModel;

namespace RevitPlugin.UI.View.Validations
{
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Anchored, so "12" matches while "1a" and "" do not.
        /// </summary>
        private readonly Regex regex = new Regex("^\\d+$");

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!regex.IsMatch(e.Text))
            {
                // Marking the input handled keeps the text out of the box.
                e.Handled = true;
                (this.DataContext as SaveOptionsViewModel).IslabelVisible = Visibility.Visible;
            }
            else
            {
                (this.DataContext as SaveOptionsViewModel).IslabelVisible = Visibility.Hidden;
            }

            base.OnPreviewTextInput(e);
        }
    }
}
