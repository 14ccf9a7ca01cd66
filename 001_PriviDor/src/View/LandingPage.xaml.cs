using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PriviDor.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PriviDor.CustomControl;
using PriviDor.DataModel;

namespace PriviDor.View
{
	/// <summary>
	/// Landing page of the application.
	/// </summary>
    public partial class LandingPage : PageBaseClass
    {
        // Context info
        private MainPageViewModel vm;

        /// <summary>
        /// Constructor for LandingPage.
        /// </summary>
        public LandingPage() : base(App.PlaytoContext)
        {
            InitializeComponent();
            // Hands the page's overlay controls to the base class so that CloseControls and the
            // Close* helpers below can act on them; it must run after InitializeComponent, because
            // the named controls are null until then.
            InitControl(ContentGrid, HitTestCanvas, VolumeControl, SeekController, SpeedController, ResolutionController, NowPlayingControl);
            
            // set data context
            vm = new MainPageViewModel();
       		DataContext = vm;
        }


        #region Base class Override
        /// <summary>
        /// Handle involved operations when navigating to this page.
        /// </summary>
        /// <param name="e">Navigation event arguments</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

			// Re-read on every arrival so the landing image follows the last shared image, even
			// after the page is cached in the back stack.
			vm.ImagePath = PlayContext.LastSharedImagePath;
            // Each handler added here is removed in OnNavigatedFrom; without that removal,
            // returning to the page would attach a second handler and every volume or seek change
            // would be sent twice.
            VolumeControl.VolumeChanged += VolumeControl_VolumeChanged;
			SeekController.MediaPositionChanged += SeekController_MediaPositionChanged;
            
            if (ApplicationBar != null && ApplicationBar.Buttons != null)
            {
                // Hides an application bar that has no buttons, so an empty bar does not cover the
                // content.
                ApplicationBar.Opacity = ApplicationBar.Buttons.Count > 0 ? 1 : 0;
            }
        }


        /// <summary>
        /// Handle involved operations when navigating from this page.
        /// </summary>
        /// <param name="e">Navigation event arguments</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
        	base.OnNavigatedFrom(e);

            VolumeControl.VolumeChanged -= VolumeControl_VolumeChanged;
			SeekController.MediaPositionChanged -= SeekController_MediaPositionChanged;	
			
            // Overlays are closed when leaving so the page does not reopen with a stale overlay
            // shown when the user comes back.
            CloseSlideShowControl();
            CloseVolumeControl();
            CloseSeekControl();
            CloseResolutionControl();
        }
		#endregion 
		
        /// <summary>
        /// Handle involved operations when user press back key.
        /// </summary>
        /// <param name="e">Cancel event arguments</param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // When CloseControls reports that it closed something, the back press is spent on
            // dismissing that overlay and the page stays; otherwise back navigation goes ahead.
            if (CloseControls())
            {
                e.Cancel = true;
            }
        }

        void ImagePlaceholder_OnImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Clears the stored path when the image cannot load, so the next visit does not try
            // the same failing path again.
            PlayContext.LastSharedImagePath = null;
        }

        #region Control event handler
		/// <summary>
		/// Navigate to redirect page.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
		void Videos_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
		    NavigationService.Navigate(new Uri("/View/VideoHubPage.xaml", UriKind.Relative));
		}
		
		/// <summary>
		/// Navigate to redirect page.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
		void Photos_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
		    NavigationService.Navigate(new Uri("/View/ImageHubPage.xaml", UriKind.Relative));
		}

		/// <summary>
		/// Navigate to redirect page.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
		void Music_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
		    NavigationService.Navigate(new Uri("/View/MusicHubPage.xaml", UriKind.Relative));
		}

        /// <summary>
        /// Close open controls.
        /// </summary>
        /// <param name="sender">Event object</param>
        /// <param name="e">Event arguments</param>
		private void Canvas_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            CloseControls();
        }

		/// <summary>
		/// Open currently played page.
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
		private void NowPlayingControl_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{            
            NavigateToSharing();
		}
		
		/// <summary>
		/// Manage application bar state when showing menu
		/// </summary>
		/// <param name="sender">Event object</param>
		/// <param name="e">Event arguments</param>
		void ApplicationBar_OnStateChanged(object sender, ApplicationBarStateChangedEventArgs e)
		{
		    // The bar stays visible while its menu is open even with no buttons; otherwise the
		    // expanded menu would draw on a fully transparent bar.
		    if (ApplicationBar.Buttons != null)
		        ApplicationBar.Opacity = ((ApplicationBar) sender).Buttons.Count > 0 || e.IsMenuVisible 
                    ? 1 : 0;
		}
		#endregion	
    }
}
