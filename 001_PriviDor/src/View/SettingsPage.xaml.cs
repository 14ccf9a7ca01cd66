/*
 * Settings page bound to its view model, with a logout button whose click handler passes straight
 * to the view model's Logout.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PriviDor.ViewModel;
using Microsoft.Live;
using System.Windows.Navigation;

namespace PriviDor.View
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        private SettingsPageViewModel vm = new SettingsPageViewModel();

         public SettingsPage()
        {
            InitializeComponent();
            this.DataContext = vm;
         }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void logout_Click(object sender, RoutedEventArgs e)
        {
            vm.Logout();
        }
    }
}
