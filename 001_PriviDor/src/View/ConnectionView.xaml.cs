using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using PlayToLibrary.Interface;
using PriviDor.CustomControl;
using PriviDor.DataModel;
using PriviDor.Resources;
using PriviDor.ViewModel;

namespace PriviDor.View
{
    /// <summary>
    /// Lists the renderers on the Wi-Fi and connects the one the user picks, then goes back to
    /// the page that sent the user here.
    /// </summary>
    public partial class ConnectionView : PhoneApplicationPage
    {
        private ConnectionViewModel vm;

        public ConnectionView()
        {
            InitializeComponent();
            vm = new ConnectionViewModel(App.PlayToConnect);
            vm.PropertyChanged += vm_PropertyChanged;
            vm.DMRConnectionChanged += vm_DMRConnectionChanged;
            DataContext = vm;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            vm.Initialize();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            vm.DeInitialize();
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The search and empty-list flags become visibility here.
            if (e.PropertyName == "IsSearchInProgress")
            {
                SearchProgress.Visibility = vm.IsSearchInProgress ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (e.PropertyName == "EmptyListTextVisible")
            {
                EmptyListText.Visibility = vm.EmptyListTextVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void RendererList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IDMR dmr = RendererList.SelectedItem as IDMR;
            if (dmr == null)
            {
                return;
            }
            // Connecting drops the renderer in use; the context is told first, so that it does
            // not take the drop for a lost connection.
            if (App.PlaytoContext.Connected)
            {
                (App.PlaytoContext as PlayToContext).SetUserInitiatedDisconnect();
            }
            if (!vm.ConnectToDMR(dmr.DeviceUDN))
            {
                ShowCantConnect();
            }
        }

        private void vm_DMRConnectionChanged(object sender, DmrConnectionArgs e)
        {
            if (e.Error)
            {
                ShowCantConnect();
            }
            else
            {
                // The page the user came from sends the item that was waiting for a TV.
                App.PlaytoContext.AutoShareAfterConnection = true;
                NavigationService.GoBack();
            }
        }

        private void ShowCantConnect()
        {
            // Cleared so that the same renderer can be picked again.
            RendererList.SelectedItem = null;
            ErrorPopup.Show(AppResources.NLPlayToRemoteCantConnectDialogTitleText, AppResources.NLPlayToRemoteCantConnectTextText, AppResources.NLPlayToCloseButtonText);
        }

        private void WifiButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ChangeWifi();
        }
    }
}
