using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PriviDor.DataModel;
using System.Collections.ObjectModel;

namespace PriviDor.CustomControl.PictureWrap
{
    public partial class DynamicScrollViewer
    {
        public int ChildrenCount
        {
            get { return _canvas.Children.Count; }
        }

        public double VerticalOffset
        {
            get { return _scroller.VerticalOffset; }
        }

        /// <summary>
        /// Gets or sets the photo data context.
        /// </summary>
        /// <value>The photo data context.</value>
        public ObservableCollection<IModel> PhotoDataContext
        {
            get { return _canvas.PhotoDataContext; }
            set { _canvas.PhotoDataContext = value; }
        }

        public PictureListItem LastPictureListItemTap
        {
            get { return _canvas.LastPictureListItemTap; }
            protected set { }
        }
        
        public bool IsSelectionEnabled
        {
            get { return _canvas.IsSelectionEnabled; }
            set { _canvas.IsSelectionEnabled = value; }
        }

        public bool IsMaxAllowedSelectedCount
        {
            get
            {
                return _canvas.IsMaxAllowedSelectedCount;
            }
        }

        public bool IsSimpleMode { protected get { return _canvas.IsSimpleMode; } set { _canvas.IsSimpleMode = value; } }

        // This is the Timer used to watch for scrolling when we're scrolling
        private readonly DispatcherTimer _listeningTimer = new DispatcherTimer();

        // This is the ScrollViewer for scrolling photos on and off screen
        private ScrollViewer _scroller;

        // This is the Canvas that actually contains all the photos
        private PictureWrapPanel _canvas;


        // This is the last-known scroll position.  We use this to detect changes so that
        // we know where to pre-populate photos to
        double _verticalOffset;

        // This is a reference to the VisualStateGroup (concept used in Silverlight only, in Windows Phone we use some tricks to get around that)
        //   abranch from the actual ScrollViewer which we use to hook the view-state changed event
        VisualStateGroup _vgroup;

        // This is how we hook the current-view-state changed event so that we can start and stop Timer-related events to watch for scrolling when we need to
        EventHandler<VisualStateChangedEventArgs> _scrollerWatchingEventHandler;

        // This is a special counter to give us extra chances to detect when the view port hasn't moved, but the Timer-related events should be stopped
        int _extraPollCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicScrollViewer"/> class.
        /// </summary>
        public DynamicScrollViewer()
        {
            InitializeComponent();

            // Hook the Timer interval and its callback
            _listeningTimer.Interval = TimeSpan.FromMilliseconds(100);
            _listeningTimer.Tick += ListeningTimer_Tick;

            // Create the ScrollViewer and its children
            CreateScroller();
        }

        /// <summary>
        /// Creates the scroller that inside there is the canvas
        /// </summary>
        private void CreateScroller()
        {
            // The scroller is always rebuilt with a new panel, so every handler and cached child
            // of the old one is dropped here.
            _scroller = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden
            };

            _scroller.Loaded += _scroller_Loaded;

            double height = 0;
            bool isSimpleMode = false;

            // On a rebuild the old panel's height and simple-mode flag are carried over and its
            // tiles are released before it is replaced.
            if (_canvas != null)
            {
                height = _canvas.Height;

                _canvas.ClearAllChildren();

                // Read before _canvas is reassigned, because IsSimpleMode forwards to the current
                // panel.
                isSimpleMode = this.IsSimpleMode;
            }

            // Width 480 holds four columns: 24 left margin plus 4 × 102 tiles plus 3 × 8 gaps
            // gives 456.
            _canvas = new PictureWrapPanel()
            {
                Height = height,
                Width = 480,
                VerticalAlignment = VerticalAlignment.Top,
                IsSimpleMode = isSimpleMode,
                Background = new SolidColorBrush(Colors.Transparent)
            };

            _scroller.Content = _canvas;
            Content = _scroller;
        }


        /// <summary>
        /// Sets the position of the scroller, and pre-populates appropriate items for that area.
        /// </summary>
        /// <param name="pos">The pos.</param>
        public void SetPosition(double pos, bool async)
        {
            // Without data there is nothing to lay out, so the current scroller is kept.
            if (PhotoDataContext == null)
            {
                return;
            }

            // Stop listening for events
            _listeningTimer.Stop();
            if (_vgroup != null)
            {
                // The old visual state group belongs to the discarded scroller; unhooking it stops
                // a stale handler from restarting the timer.
                _vgroup.CurrentStateChanging -= _scrollerWatchingEventHandler;
            }

            // Remove and cleanup the scroller and its children
            ObservableCollection<IModel> photoDataContext = PhotoDataContext;

            CreateScroller();
            // The data reference is kept across the rebuild so positions computed earlier still
            // apply to the new panel.
            PhotoDataContext = photoDataContext;

            // Forces a layout pass so ViewportHeight is valid before it is used to clamp the
            // position.
            _scroller.UpdateLayout();

            // Move the scroller to the suggested position, in bounds, and pre-populate
            pos = Math.Max(0, Math.Min(pos, _canvas.Height - _scroller.ViewportHeight + _canvas.Margin.Bottom));

            if (async)
            {
                // Deferred so the scroll happens after the new scroller is in the visual tree;
                // population below still runs at once for pos.
                App.RootFrame.Dispatcher.BeginInvoke(() =>
                {
                    _scroller.ScrollToVerticalOffset(pos);
                });
            }
            else
            {
                _scroller.ScrollToVerticalOffset(pos);
            }

            _canvas.Populate(pos, _scroller.ViewportHeight);
        }

        public void SetPositionEnd()
        {
            // The end position is the same upper bound SetPosition clamps to.
            double pos = _canvas.Height - _scroller.ViewportHeight + _canvas.Margin.Bottom;
            SetPosition(pos, true);
        }

        public void CalculateItemPositions()
        {
            // Polling stops first so a tick cannot populate from a panel whose layout is being
            // rebuilt.
            _listeningTimer.Stop();
            _canvas.CalculateItemPositions();
        }

        public void ClearAllChildren()
        {
            _listeningTimer.Stop();
            _canvas.ClearAllChildren();
        }

        public bool IsAnyItemSelected()
        {
            return _canvas.IsAnyItemSelected();
        }

        /// <summary>
        /// Handles the Loaded event of the _scroller control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        void _scroller_Loaded(object sender, RoutedEventArgs e)
        {
            // Handled once; a rebuilt scroller registers its own Loaded handler.
            _scroller.Loaded -= _scroller_Loaded;

            // Hook the ViewStateChanged event to start and stop the Timer event to watch for scrolls,
            // so that we avoid using CPU when we don't need to.
            var border = VisualTreeHelper.GetChild(_scroller, 0) as FrameworkElement;
            if (border != null)
            {
                _vgroup = PictureScrollViewer.FindVisualState(border, "ScrollStates");
                if (_vgroup != null)
                {
                    _scrollerWatchingEventHandler = ScrollViewer_CurrentStateChanging;
                    _vgroup.CurrentStateChanging += _scrollerWatchingEventHandler;
                }
            }
        }

        /// <summary>
        /// Handles the CurrentStateChanging event of the ScrollViewer control, to stop and start the Timer-event uses to watch for changes to the observable area
        /// when those events aren't needed
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.VisualStateChangedEventArgs" /> instance containing the event data.</param>
        void ScrollViewer_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            string newStateName = e.NewState.Name;
            // Polling starts only while scrolling and the counter is reset, so the timer runs
            // until scrolling ends.
            if (newStateName == "Scrolling")
            {
                _listeningTimer.Start();
                lock (_listeningTimer)
                {
                    _extraPollCounter = 0;
                }
            }
            else if (newStateName == "NotScrolling")
            {
                lock (_listeningTimer)
                {
                    // 50 ticks at 100 ms keep polling for about 5 seconds after scrolling stops,
                    // so the final resting offset is still populated.
                    _extraPollCounter = 50; // account for scrolling fast and not stoping exactly when the state 
                }                           // will change, so that we stop the caching if the scrolling stopped
            }
        }

        // This is our Timer-based event to check for scroller changes by polling right when we need to
        void ListeningTimer_Tick(object sender, EventArgs e)
        {
            lock (_listeningTimer)
            {
                // A counter of 0 means scrolling is still under way and the timer keeps running;
                // only a positive count winds it down.
                if (_extraPollCounter > 0)
                {
                    _extraPollCounter--;
                    if (_extraPollCounter == 0)
                    {
                        _listeningTimer.Stop();
                    }
                }
            }

            double offset = _scroller.VerticalOffset;
            // Repopulates only when the offset really moved, to avoid redundant add/remove passes
            // each tick.
            if (Math.Abs(offset - _verticalOffset) > double.Epsilon)
            {
                _verticalOffset = offset;
                _canvas.Populate(_scroller.VerticalOffset, _scroller.ViewportHeight);
            }
        }
    }

}
