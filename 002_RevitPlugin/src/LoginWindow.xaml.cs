/*
 * Collects a name, email and organization, checks them, and passes them to
 * LicenseManager.RegisterUser, closing the dialog with DialogResult true only when that call
 * reports success. The organization combo box shows or hides a free-text box, and that box's text
 * becomes the organization only while the selected item's text equals cf.az().
 */
using System.Windows;
using System.Text.RegularExpressions;
using bo;

namespace RevitPlugin
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void OrganizationType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Returns early while OtherOrgName is still null, so a selection change raised before
            // that field is set does nothing.
            if (OtherOrgName == null) return;

            if ((OrganizationType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content.ToString() == cf.az())
            {
                OtherOrgName.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                OtherOrgName.Visibility = System.Windows.Visibility.Collapsed;
                // Collapsing also replaces the hidden box's text with the cf.aC() value.
                OtherOrgName.Text = cf.aC();
            }
        }

        private async void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            string name = NameBox.Text.Trim();
            string email = EmailBox.Text.Trim();
            string pattern = cf.bK();
            
            // The email format check runs before the empty-field check, so a badly formed email
            // shows the first message even when other fields are blank.
            if (!System.Text.RegularExpressions.Regex.IsMatch(email, pattern))
            {
                MessageBox.Show(cf.bk(), cf.bL());
                return;
            }

            // With no selection, org is null, and the emptiness check below rejects it.
            string org = (OrganizationType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content.ToString();
            // If the custom choice is picked but its text box is blank, org becomes empty and is
            // rejected below.
            if (org == cf.az())
            {
                org = OtherOrgName.Text.Trim();
            }

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(org))
            {
                MessageBox.Show(cf.bl(), cf.bM());
                return;
            }

            // The button stays disabled during the await so a second click cannot start another
            // registration.
            BtnRegister.Content = cf.bm();
            BtnRegister.IsEnabled = false;

            bool success = await LicenseManager.RegisterUser(name, email, org);

            if (success)
            {
                MessageBox.Show(cf.bN(), cf.bn());
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // On failure the window stays open with the button re-enabled and no message from
                // this method.
                BtnRegister.Content = cf.bO();
                BtnRegister.IsEnabled = true;
            }
        }
    }
}
