/*
 * Fills a fixed grid of 50-pixel cells with randomly placed tiles, small ones taking one cell and
 * big ones a 2×2 block, and keeps flipping random tiles to show a new picture. Initialize builds
 * the row and column definitions, calls fillGrid to place tiles, then starts two timers. fillGrid
 * places tiles one by one through addChildren, which books cells in the occupancy table via
 * findFreeSpot and registers one flip storyboard per tile. Both timers call the same tick handler,
 * which starts one stored storyboard; its completion chains into the second half of the flip,
 * which swaps the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Media;


namespace PriviDor.CustomControl
{
    public partial class FlippingImageGrid : UserControl
    {
        /// <summary>
        /// A big tile is exactly twice the small size, so it fills the two rows and two columns it
        /// spans: 2 × 50 = 100.
        /// </summary>
        const int SIZE_BIG = 100;
        const int SIZE_SMALL = 50;
        /// <summary>
        /// Cell codes stored in table: 0 is free, 1 is held by a small tile, and 2 by any of the
        /// four cells of a big tile.
        /// </summary>
        const byte EMPTY = 0;
        const byte SMALL_IMAGE = 1;
        const byte BIG_IMAGE = 2;
        private int row;
        private int column;
        /// <summary>
        /// Index of the last storyboard started; it starts at 0, so a first tick that picks index 0
        /// starts nothing unless there is only one tile.
        /// </summary>
        private int lastIndex = 0;
        
        /// <summary>
        /// Occupancy map indexed [column, row], which matches the [x, y] order findFreeSpot uses;
        /// fillGrid rebuilds it on every fill.
        /// </summary>
        private byte[,] table;
        private Random rnd;
        /// <summary>
        /// The two timers run at 5 s and 3 s but share timer_Tick, so flips come from two
        /// independent schedules.
        /// </summary>
        private DispatcherTimer timer;
        private DispatcherTimer timer2;
        /// <summary>
        /// One entry per placed tile, in placement order; only the first-half storyboard of each
        /// tile is stored, because the second half is started by the first one's Completed handler.
        /// </summary>
        private List<Storyboard> storyboardList;
        private Color color1;
        private Color color2;
        /// <summary>
        /// Length of each half of a flip, so a full flip lasts 1 s.
        /// </summary>
        private TimeSpan FLIPTIME = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// RowCount, ColumnCount, Color1 and Color2 are only read during Initialize and Randomize,
        /// so set them before calling either.
        /// </summary>
        public int RowCount
        {
            get { return row; }
            set { row = value; }
        }

        public int ColumnCount
        {
            get { return column; }
            set { column = value; }
        }

        public Color Color1
        {
            get { return color1; }
            set { color1 = value; }
        }

        public Color Color2
        {
            get { return color2; }
            set { color2 = value; }
        }

        public FlippingImageGrid()
        {
            InitializeComponent();
            this.rnd = new Random();
            this.storyboardList = new List<Storyboard>();
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(5);
            this.timer.Tick += new EventHandler(timer_Tick);
            this.timer2 = new DispatcherTimer();
            this.timer2.Interval = TimeSpan.FromSeconds(3);
            this.timer2.Tick += new EventHandler(timer_Tick);
        }
        
        /// <summary>
        /// Must run once before Randomize, since only this call adds the row and column definitions
        /// that the tiles are placed into.
        /// </summary>
        public void Initialize()
        {
            this.formGrid(this.column, this.row, SIZE_SMALL);
            this.fillGrid();
            this.Start();
        }
        
        /// <summary>
        /// Picks a random tile to flip, skipping the pick when it equals the previous one so the
        /// same tile is not restarted mid-flip by back-to-back ticks; a single tile is always
        /// picked. With an empty storyboard list
        /// Next(0, 0) returns 0 and the indexer throws, which the catch turns into a message box.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                int index = this.rnd.Next(0, this.storyboardList.Count);
                if (index != lastIndex || this.storyboardList.Count == 1)
				{
					this.lastIndex = index;
					this.storyboardList[index].Begin();
				}
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every row and column gets the same fixed pixel size; a big tile gets its 100-pixel size
        /// by spanning two of them.
        /// </summary>
        private void formGrid(int columns, int rows, int size)
        {
            for (int i = 0; i < rows; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(size);
                baseGrid.RowDefinitions.Add(rowDefinition);
            }

            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = new GridLength(size);
                baseGrid.ColumnDefinitions.Add(columnDefinition);
            }
        }

        /// <summary>
        /// Scans rows top to bottom and, within each row, columns left to right, then books the
        /// first free spot in the table. A big tile needs its cell plus the cells to the right,
        /// below and diagonally below-right all free; otherwise the scan moves on. On a 2×2 grid
        /// with only [0,0] taken, a big request fails while a small one books [1,0]. The returned
        /// coordinate is the top-left cell.
        /// </summary>
        private Cord findFreeSpot(childType type)
        {
            for (byte y = 0; y < this.table.GetLength(1); y++)
            {
                for (byte x = 0; x < this.table.GetLength(0); x++)
                {
                    if (this.table[x, y] == EMPTY)
                    {
                        if     (type == childType.small)
                        {
                            this.table[x, y] = SMALL_IMAGE;
                            return new Cord(){X = x, Y = y};
                        }
                        else
                        {
                            // Highest valid indices; the check on the next line keeps x + 1 and y
                            // + 1 inside the table.
                            int maxY = this.table.GetLength(1) - 1;
                            int maxX = this.table.GetLength(0) - 1;

                            if (y < maxY && x < maxX &&
                                this.table[x + 1, y] == EMPTY &&
                                this.table[x, y + 1] == EMPTY &&
                                this.table[x + 1, y + 1] == EMPTY)
                            {
                                this.table[x, y] = BIG_IMAGE;
                                this.table[x, y + 1] = BIG_IMAGE;
                                this.table[x + 1, y] = BIG_IMAGE;
                                this.table[x + 1, y + 1] = BIG_IMAGE;
                                return new Cord(){X = x, Y = y};
                            }
                        }
                    }
                }
            }

            // Both coordinates are null when nothing fits, which addChildren reads as failure.
            return new Cord(){ X = null, Y = null };
        }

        /// <summary>
        /// Discards all tiles and storyboards and lays out a new random arrangement on the existing
        /// rows and columns.
        /// </summary>
        public void Randomize()
        {
            this.fillGrid();
        }

        /// <summary>
        /// Checking IsEnabled lets Start be called again without restarting a timer that is already
        /// running.
        /// </summary>
        public void Start()
        {
            if (!this.timer.IsEnabled) this.timer.Start();
            if (!this.timer2.IsEnabled) this.timer2.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
            this.timer2.Stop();
        }

        /// <summary>
        /// Counts free cells down to zero while placing tiles. With 4 or more cells free, roughly 3
        /// in 10 tries (Next(0, 10) is 7, 8 or 9) ask for a big tile, and the rest ask for a small
        /// one. A request that cannot be placed leaves the count unchanged, and the loop just tries
        /// again. A 3×3 grid starts at 9; after one big and two small tiles it reaches 3, and from
        /// then on only small tiles are placed. With a zero row or column count, the do-while runs
        /// once, placement fails, and the loop ends.
        /// </summary>
        private void fillGrid()
        {
            baseGrid.Children.Clear();
            this.storyboardList.Clear();
            this.table = new byte[this.column, this.row];
            int emptySpotCount = this.column * this.row;

            do
            {
                // Below 4 free cells no 2×2 block can exist, so only small tiles are requested.
                if (emptySpotCount < 4)
                {
                    if (this.addChildren(childType.small))
                    {
                        emptySpotCount--;
                    }
                }
                else if (this.rnd.Next(0, 10) > 6)
                {
                    if (this.addChildren(childType.big))
                    {
                        emptySpotCount -= 4;
                    }
                }
                else
                {
                    if (this.addChildren(childType.small))
                    {
                        emptySpotCount--;
                    }
                }
            }
            while (emptySpotCount > 0);
        }

        /// <summary>
        /// Half the time it returns a thumbnail of a random picture from the device media library;
        /// otherwise, or when the library has no pictures, it returns an empty bitmap, so the tile
        /// shows only its background color.
        /// </summary>
        private BitmapImage getImage()
        {
            BitmapImage bitmapImage = new BitmapImage();
            if (rnd.Next(0, 2) == 1)
            {
                using (MediaLibrary ml = new MediaLibrary())
                {
                    if (ml.Pictures.Count > 0)
                    {
                        // The thumbnail stream is disposed as soon as SetSource has been given it.
                        using (var thumbnail = ml.Pictures[rnd.Next(0, ml.Pictures.Count)].GetThumbnail())
                        {
                            bitmapImage.SetSource(thumbnail);
                        }
                    }
                }
            }

            return bitmapImage;
        }

        /// <summary>
        /// Returns false without touching the grid when findFreeSpot finds no room; otherwise it
        /// adds one tile and one storyboard, and then the caller lowers its free-cell count.
        /// </summary>
        private bool addChildren(childType type)
        {
            Cord cord = this.findFreeSpot(type);
            if (!cord.X.HasValue)
            {
                return false;
            }

            Image img = new Image();
            img.Source = getImage();

            // The image is wrapped in a Grid so the background color and the projection used for
            // flipping belong to the wrapper, not to the picture.
            Grid grid = new Grid();
            grid.Children.Add(img); 

            Grid.SetColumn(grid, cord.X.Value);
            Grid.SetRow(grid, cord.Y.Value);

            baseGrid.Children.Add(grid);
            grid.Projection = new PlaneProjection();
            // Each tile gets Color1 or Color2 with equal odds.
            if (rnd.Next(0, 2) == 1)
            {
                grid.Background = new SolidColorBrush(color1);
            }
            else
            {
                grid.Background = new SolidColorBrush(color2);
            }

            if (type == childType.big)
            {
                grid.Width = SIZE_BIG;
                grid.Height = SIZE_BIG;
                Grid.SetColumnSpan(grid, 2);
                Grid.SetRowSpan(grid, 2);
            }
            else
            {
                grid.Width = SIZE_SMALL;
                grid.Height = SIZE_SMALL;
            }

            // Same PlaneProjection object assigned above; the animations and the completion
            // handlers all act on it.
            PlaneProjection projection = grid.Projection as PlaneProjection;

            Storyboard flipStoryboard = new Storyboard();
            Storyboard flipStoryboard2 = new Storyboard();
            // First half turns the tile edge-on at 90 degrees; the image is swapped while
            // invisible, then the rotation jumps to 270 so the second half continues to 360 and
            // the tile comes back face-up. Each storyboard is stopped when it completes, so its
            // held end value gives way to the local value set here.
            flipStoryboard.Completed += (sender, e) =>
            {
                flipStoryboard.Stop();
                projection.RotationX = 270;
                img.Source = getImage();
                flipStoryboard2.Begin();
            };
            flipStoryboard2.Completed += (sender, e) =>
            {
                flipStoryboard2.Stop();
                projection.RotationX = 0;
            };
            
            // Neither animation sets From, so each one starts from the current RotationX: 0 for
            // the first and 270 for the second, as set in the handler.
            DoubleAnimation rotateAnimation1 =
                new DoubleAnimation()
                {
                    Duration = new Duration(FLIPTIME),
                    To = 90
                };
            DoubleAnimation rotateAnimation2 =
                new DoubleAnimation()
                {
                    Duration = new Duration(FLIPTIME),
                    To = 360
                };

            Storyboard.SetTarget(rotateAnimation1, projection);
            Storyboard.SetTargetProperty(
                rotateAnimation1,
                new PropertyPath(
                    PlaneProjection.RotationXProperty));

            Storyboard.SetTarget(rotateAnimation2, projection);
            Storyboard.SetTargetProperty(
                rotateAnimation2,
                new PropertyPath(
                    PlaneProjection.RotationXProperty));


            flipStoryboard.Children.Add(rotateAnimation1);
            flipStoryboard2.Children.Add(rotateAnimation2);

            // The storyboard list index a tick picks is this tile's placement order.
            this.storyboardList.Add(flipStoryboard);
            return true;
        }
    }
}
