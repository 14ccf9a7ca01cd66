/*
 * Shows each localized error dialog, or opens the settings page, from a test page of buttons. A
 * single click handler reads the name of the button that was pressed and picks the AppResources
 * strings for that case, then passes them to ErrorPopup.Show. No state is kept between clicks, so
 * buttons can be pressed in any order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PriviDor.CustomControl;
using PriviDor.Resources;

namespace PriviDor.View
{
    public partial class LocalizationButtonPage : PhoneApplicationPage
    {
        public LocalizationButtonPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared by all the buttons on the page: the button's Name picks the action, and a name
        /// with no matching case does nothing.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The direct cast assumes only Button controls are wired to this handler; any other
            // sender would throw InvalidCastException.
            var button = (Button) sender;

            // Case labels must match the XAML button names character for character, spelling
            // included, or the click falls through silently.
            switch (button.Name)
            {
                case "WifiConnectionLost":
                    // Each popup case passes three AppResources strings in the order title,
                    // message, button label, so the dialog shows the text for the current culture.
                    ErrorPopup.Show(AppResources.NLPlayToInternetLostDialogTitleText, AppResources.NLPlayToInternetLostDialogText, AppResources.NLPlayToSettingsButtonText);
                    break;

                case "ConnectionLost":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteLostDialogTitleText, AppResources.NLPlayToRemoteLostDialogText, AppResources.NLPlayToReconnectButtonText);
                    break;

                case "RemoteDeviceNotAnswering":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteNotAsweringDialogTitleText, AppResources.NLPlayToRemoteNotAnsweringDialogText, AppResources.NLPlayToTryAgainButtonText);
                    break;

                case "ConnectionCannotBeEstablished":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToRemoteCantConnectTextText, AppResources.NLPlayToTryAgainButtonText);
                    break;

                case "RebootOfTheRemoteDeviceNeeded":
                    ErrorPopup.Show(AppResources.NLPlayToRebootDialogTitleText, AppResources.NLPlayToRebootDialogTextText, AppResources.NLPlayToTryAgainButtonText);
                    break;

                case "ImcompatibilityWithTheFirmware":
                    ErrorPopup.Show(AppResources.NLPlayToNotCompatibleDialogTitleText, AppResources.NLPlayToNotCompatibleDialogTextText, AppResources.NLPlayToDownloadButtonText);
                    break;

                case "MediaCannotBeRendered":
                    ErrorPopup.Show(AppResources.NLPlayToCannotRenderSongDialogTitleText, AppResources.NLPlayToCannotRenderSongDialogTextText, AppResources.NLPlayToCloseButtonText);
                    break;

                case "RendererDoesNotSupportTheMedia":
                    ErrorPopup.Show(AppResources.NLPlayToNoSupportDialogTitleText, AppResources.NLPlayToNoSupportDialogTextText, AppResources.NLPlayToCloseButtonText);
                    break;

                case "DLNAServicesNotRunning":
                    ErrorPopup.Show(AppResources.NLPlayToSomethingWentWrongTitleText, AppResources.NLPlayToDLNAServicesNotRunningTextText, AppResources.NLPlayToCloseButtonText);
                    break;

                // The three Skydrive cases reuse the cannot-connect title and the close label, and
                // differ only in their message.
                case "SkydriveCorrectTimeText":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToSkydriveCorrectTimeText, AppResources.NLPlayToCloseButtonText);
                    break;

                case "SkydriveNoConnectionText":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToSkydriveNoConnectionText, AppResources.NLPlayToCloseButtonText);
                    break;

                case "SkydriveUnableToConnectText":
                    ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToSkydriveUnableToConnectText, AppResources.NLPlayToCloseButtonText);
                    break;

                // This is the only case that navigates instead of showing a popup.
                case "Settings":
                    NavigationService.Navigate(new Uri("/View/SettingsPage.xaml", UriKind.Relative));
                    break;
            }
        }
    }
}
