using Windows.System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using PriviDor.DataModel;
using Microsoft.Phone.Controls;


namespace PriviDor.CustomControl.PictureWrap
{
    public partial class PictureListItem : UserControl
    {
        /// <summary>
        /// Real data model reference.
        /// </summary>
        public IModel Model { get; set; }

        /// <summary>
        /// Textblock color will be changed.
        /// Use to change from black to white/black by theme.
        /// </summary>
        /// <param name="color">The color.</param>
        public void TextForeground(Color color)
        {
            // Replaces the brush each time rather than mutating a shared one.
            header.Foreground = new SolidColorBrush(color);
        }

        #region Canvas coordinates
        /// <summary>
        /// Gets or sets the X position.
        /// </summary>
        /// <value>The X position.</value>
        public double MoveControlX
        {
            // Position is a dependency property so it can be set or animated; the change callback
            // moves the render transform.
            get { return (double)GetValue(MoveControlXProperty); }
            set { SetValue(MoveControlXProperty, value); }
        }

        public static readonly DependencyProperty MoveControlXProperty =
            DependencyProperty.Register("MoveControlX", typeof(double), typeof(PictureListItem), new PropertyMetadata(0.0, MoveControlXUpdated));

        /// <summary>
        /// Moves the control X updated.
        /// Call when position is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public static void MoveControlXUpdated(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Every value change is pushed to the TranslateTransform, which is what actually
            // places the tile on the canvas.
            MoveControlXPlace((PictureListItem)sender, (double)e.NewValue);
        }

        private static void MoveControlXPlace(PictureListItem control, double value)
        {
            // Placement uses a render transform rather than Canvas.Left, so layout is not re-run
            // when a tile moves.
            control.moveme.X = value;
        }


        /// <summary>
        /// Gets or sets the Y position.
        /// </summary>
        /// <value>The Y position.</value>
        public double MoveControlY
        {
            // Same pattern as MoveControlX for the vertical offset.
            get { return (double)GetValue(MoveControlYProperty); }
            set { SetValue(MoveControlYProperty, value); }
        }

        public static readonly DependencyProperty MoveControlYProperty =
            DependencyProperty.Register("MoveControlY", typeof(double), typeof(PictureListItem), new PropertyMetadata(0.0, MoveControlYUpdated));

        /// <summary>
        /// Moves the control Y updated.
        ///  Call when position is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public static void MoveControlYUpdated(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MoveControlYPlace((PictureListItem)sender, (double)e.NewValue);
        }

        private static void MoveControlYPlace(PictureListItem control, double value)
        {
            control.moveme.Y = value;
        }
        #endregion Canvas coordinates

        public PictureListItem()
        {
            InitializeComponent();
            // Adds StackPanel to the global tiltable list on every construction; the list is
            // shared by all controls.
            TiltEffect.TiltableItems.Add(typeof(StackPanel));
        }
    }
}
