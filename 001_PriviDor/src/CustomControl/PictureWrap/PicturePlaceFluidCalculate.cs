/*
 * Lays out a list of models on a four-column grid of square cells, first-fit, and returns the
 * height the layout needs. Build walks the list in order and asks GetNextSmall for one free cell,
 * or GetNextBig for a free 2x2 block when the item is a Container. It writes the returned offsets
 * into the item's X and Y. Both searches mark one shared occupancy matrix, so no item takes space
 * an earlier item holds, and GetClusterLines then finds the last used row.
 */
using System.Collections.ObjectModel;
using System.Windows;
using PriviDor.DataModel;

namespace PriviDor.CustomControl.PictureWrap
{
    public static class PicturePlaceFluidCalculate
    {
        //This is for placing photos that are 2x2 items.
        public static double Build(ObservableCollection<IModel> list, bool isSimpleMode)
        {
            double y = 0;
            // Each item spans at most two rows, so twice the count gives enough rows even if every
            // item stacks vertically.
            int max = (list.Count * 2);
            // Index order is [column, row]; 0 marks a free cell and 1 a taken one.
            int[,] placesMatrix = new int[4, max];
            
            //Calculate all the X-Y values for items.
            foreach (IModel item in list)
            {
                CalculateResult result = null;

                if (item.Container)
                {
                    result = GetNextBig(placesMatrix, max);
                }
                else
                {
                    result = GetNextSmall(placesMatrix, max);
                }

                item.X = result.X;
                item.Y = y + result.Y;
            }
            // Height is rows used times the cell pitch: with SINGLEHEIGHT 102 and MARGIN 8, five
            // used rows give 5 × 110 = 550.
            y += GetClusterLines(placesMatrix, max) * (PictureSettings.SINGLEHEIGHT + PictureSettings.MARGIN);
            return y;
        }

        private static CalculateResult GetNextSmall(int[,] placesMatrix, int max)
        {
            CalculateResult result = new CalculateResult();
            result.X = PictureSettings.LEFTMARGIN;
            for (int c = 0; c < max; c++)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (placesMatrix[i, c] == 0)
                    {
                        placesMatrix[i, c] = 1;
                        // Offsets step by the cell pitch, so column 2, row 3 gives X = 24 + 2 ×
                        // 110 = 244 and Y = 330.
                        result.X += i * (PictureSettings.MARGIN + PictureSettings.SINGLEHEIGHT);
                        result.Y += c * (PictureSettings.MARGIN + PictureSettings.SINGLEHEIGHT);
                        return result;
                    }
                }
            }
            return result;
        }

        private static CalculateResult GetNextBig(int[,] placesMatrix, int max)
        {
            CalculateResult result = new CalculateResult();
            result.X = PictureSettings.LEFTMARGIN;
            for (int c = 0; c < max; c++)
            {
                // Only columns 0 to 2 are tried, because a block also needs column i + 1.
                for (int i = 0; i < 3; i++)
                {
                    if (placesMatrix[i, c] == 0 && placesMatrix[i + 1, c] == 0 && placesMatrix[i, c + 1] == 0 && placesMatrix[i + 1, c + 1] == 0)
                    {
                        placesMatrix[i, c] = 1;
                        placesMatrix[i + 1, c] = 1;
                        placesMatrix[i, c + 1] = 1;
                        placesMatrix[i + 1, c + 1] = 1;
                        result.X += i * (PictureSettings.MARGIN + PictureSettings.SINGLEHEIGHT);
                        result.Y += c * (PictureSettings.MARGIN + PictureSettings.SINGLEHEIGHT);
                        return result;
                    }
                }
            }
            return result;
        }


        private static int GetClusterLines(int[,] placesMatrix, int max)
        {
            // Scanning upward from the last row, the first occupied row fixes the count; an empty
            // matrix returns 0.
            for (int i = max - 1; i >= 0; i--)
            {
                if (placesMatrix[0, i] != 0 || placesMatrix[1, i] != 0 || placesMatrix[2, i] != 0 || placesMatrix[3, i] != 0)
                {
                    return i + 1;
                }
            }
            return 0;
        }
    }
}
