using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PriviDor.CustomControl;
using PriviDor.Resources;

namespace PriviDor.View
{
    /// <summary>
    /// Start page: goes on to the landing page when the DLNA service is running, and leaves the
    /// back stack; otherwise it tells the user the service is not running.
    /// </summary>
    public partial class FirstDecisionPage : PhoneApplicationPage
    {
        public FirstDecisionPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (App.SvcExists && !App.SvcError)
            {
                App.RootFrame.Navigated += RootFrame_Navigated;
                NavigationService.Navigate(new Uri("/View/LandingPage.xaml", UriKind.Relative));
            }
            else
            {
                ErrorPopup.Show(AppResources.NLPlayToSomethingWentWrongTitleText, AppResources.NLPlayToDLNAServicesNotRunningTextText,
                    AppResources.NLPlayToCloseButtonText, (sender, args) => Application.Current.Terminate());
            }
        }

        private void RootFrame_Navigated(object sender, NavigationEventArgs e)
        {
            App.RootFrame.Navigated -= RootFrame_Navigated;
            App.RootFrame.RemoveBackEntry();
        }
    }
}
