/*
 * Shows a modal error message box laid over the whole phone frame, with one or two buttons whose
 * click delegates the caller supplies. Each static call builds a fresh instance and starts a
 * one-second timer, which fills in the texts and buttons once a PhoneApplicationFrame is the root
 * visual and then opens the popup. While the popup is open, the frame is dimmed and cannot be hit.
 * In the cancellable form, tapping either button or pressing Back restores the frame, detaches the
 * caller's delegates and clears IsVisible.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Info;

namespace PriviDor.CustomControl
{
    public partial class ErrorPopup : UserControl
    {
        Popup _popup;
        private string _title;
        private string _content;
        private string _button1Content;
        private string _button2Content;
        private RoutedEventHandler _del1;
        private RoutedEventHandler _del2;
        /// <summary>
        /// Set from the showPopup argument; when false, neither button taps nor the Back key close
        /// the popup from this class.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Shared by every instance; Show refuses to open a second popup while this is true, and
        /// only HidePopup resets it.
        /// </summary>
        public static bool IsVisible { get; private set; }

        public ErrorPopup()
        {
            InitializeComponent();
            LayoutRoot.FlowDirection = App.RootFrame.FlowDirection;
        }
        public static void Show(string title, string notes, string button1Content, RoutedEventHandler del1  = null, string button2Content = null, RoutedEventHandler del2 = null)
        {
            if (IsVisible)
            {
                return;
            }
            // Set before the delayed display, so a second Show within the first timer tick is also
            // dropped.
            IsVisible = true;
            var popup = new ErrorPopup()
                {_title = title, _content = notes, _button1Content = button1Content, _button2Content = button2Content, _del1 = del1, _del2 = del2};
            popup.showPopup(true);
        }

        //for video not encode
        public static void ShowCannotCancel(string title, string notes, string button1Content, RoutedEventHandler del1 = null, string button2Content = null, RoutedEventHandler del2 = null)
        {
            // Unlike Show, this neither checks nor sets IsVisible, so it can open on top of
            // another popup.
            var popup = new ErrorPopup()
                { _title = title, _content = notes, _button1Content = button1Content, _button2Content = button2Content, _del1 = del1, _del2 = del2 };
            popup.showPopup(false);
        }

        private void showPopup(bool cancel)
        {
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            // The first tick comes after one second and ticks repeat each second until the root
            // frame exists, so the popup appears at least one second after the call.
            timer.Tick += (o, arg) =>
                {
                    var rootFrame =
                        (PhoneApplicationFrame)Application.Current.RootVisual;
                    if (rootFrame != null)
                    {
                        _cancel = cancel;
                        if (_cancel)
                        {
                            // Hooked only for cancellable popups, so Back closes the popup instead
                            // of leaving the page.
                            rootFrame.BackKeyPress +=
                                RootPageBackKeyPress;
                        }
                        TextBlockTitle.Text = _title;
                        TextBlockNotes.Text = _content;
                        LayoutRoot.Background = (SolidColorBrush)Resources["PhoneChromeBrush"];
                        Foreground = (SolidColorBrush)Resources["PhoneForegroundBrush"];
                        Button1.Click += _del1;
                        Button2.Click += _del2;
                        // Button1 is always shown; Button2 appears only when its text is
                        // non-empty, e.g. null gives a single-button popup.
                        if (!string.IsNullOrEmpty(_button2Content))
                        {
                            Button1.Visibility = Visibility.Visible;
                            Button1.Content = _button1Content;
                            Button2.Visibility = Visibility.Visible;
                            Button2.Content = _button2Content;
                        }
                        else
                        {
                            Button1.Visibility = Visibility.Visible;
                            Button1.Content = _button1Content;
                            Button2.Visibility = Visibility.Collapsed;
                        }

                        // Stopping here ensures the content and handlers are set up once, not on
                        // each later tick.
                        timer.Stop();
                        ShowPopup();
                    }
                };
            timer.Start();
        }

        void RootPageBackKeyPress(object sender, CancelEventArgs e)
        {
            if (_popup != null && _popup.IsOpen)
            {
                HidePopup();
                // Cancel the backkey event when the popup remains open to avoid the page from actually navigating backwards when the user hits the back key
                e.Cancel = true;
            }
        }

        private void ShowPopup()
        {
            // The null check means each instance opens its popup at most once.
            if (_popup == null)
            {
                _popup = new Popup
                {
                    Child = this
                };
                ((PhoneApplicationFrame)Application.Current.RootVisual).IsHitTestVisible = false;
                ((PhoneApplicationFrame)Application.Current.RootVisual).Opacity = 0.3;
                // ActualWidth is 0 or less before layout has run, so 480 is used in that case.
                PopUpGrid.Width = ((PhoneApplicationFrame)Application.Current.RootVisual).ActualWidth <= 0 ? 480 : ((PhoneApplicationFrame)Application.Current.RootVisual).ActualWidth;
                _popup.IsOpen = true;
            }
        }

        private void HidePopup()
        {
            if (_popup != null)
            {
                ((PhoneApplicationFrame)Application.Current.RootVisual).IsHitTestVisible = true;
                ((PhoneApplicationFrame)Application.Current.RootVisual).Opacity = 1;
                ((PhoneApplicationFrame)Application.Current.RootVisual).BackKeyPress -= RootPageBackKeyPress;
                _popup.IsOpen = false;
                // Detaching the caller's delegates keeps them from firing again if the buttons are
                // clicked after closing.
                Button1.Click -= _del1;
                Button2.Click -= _del2;
                IsVisible = false;
            }
        }

        /// <summary>
        /// These tap handlers run alongside the caller's click delegates and only close the popup
        /// in the cancellable form.
        /// </summary>
        private void Button1Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_cancel)
            {
                HidePopup();
            }
        }

        private void Button2Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (_cancel)
            {
                HidePopup();
            }
        }
    }
}
