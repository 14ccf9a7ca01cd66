using System;
using System.Windows;
using PriviDor.DataModel;

namespace PriviDor.CustomControl
{
    /// <summary>
    /// Seek panel over the page: the slider follows the context's MediaPosition within
    /// MediaLength, and a position the user picks is written to it before MediaPositionChanged is
    /// raised.
    /// </summary>
    public partial class SeekControl : OverlayControl
    {
        public delegate void SeekEvent(object sender, EventArgs e);

        public event SeekEvent MediaPositionChanged;

        public SeekControl()
        {
            InitializeComponent();
        }

        private void SeekSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Positions pushed from the context by the binding are not sent back to the renderer.
            var context = DataContext as PlayToContext;
            if (IsOpen && context != null && context.MediaPosition != (int)e.NewValue)
            {
                context.MediaPosition = (int)e.NewValue;
                if (MediaPositionChanged != null)
                {
                    MediaPositionChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
