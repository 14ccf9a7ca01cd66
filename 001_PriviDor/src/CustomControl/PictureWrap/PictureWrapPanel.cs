using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using PriviDor.ViewModel;
using System.Windows.Input;
using PriviDor.DataModel;
using Microsoft.Phone.Shell;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
using System.Windows.Shapes;

namespace PriviDor.CustomControl.PictureWrap
{
    public class PictureWrapPanel : Canvas
    {
        private bool isSimpleMode = false;
        private double _pos;

        public PictureListItem LastPictureListItemTap { get; private set; }

        public bool IsMaxAllowedSelectedCount = false;

        public bool IsSelectionEnabled { get; set; }

        public ObservableCollection<IModel> PhotoDataContext { get; set; }

        public bool IsSimpleMode 
        { 
            get { return isSimpleMode; } 
            set 
            { 
                isSimpleMode = value;
                // A 10 bottom margin outside simple mode; scroll bounds add Margin.Bottom, so it
                // is included in the end position.
                Margin = new Thickness(0, 0, 0, value ? 0 : 10);
            }
        }

        public int NumCreatedItems
        {
            get
            {
                return CreatedItems.Count();
            }
        }

        List<PictureListItem> _animateItems = new List<PictureListItem>();
        List<IModel> _deleteModels = new List<IModel>();

        Rectangle recLeftLine = new Rectangle();

        // how far to populate pictures on the top and bottom that can spring into view
        double TopExtent = 1200;
        double BottomExtent = 1200;

        // these are the actual pictures that we have created, so we can reuse them later.  Important items:
        //  y - the location off the top
        //  pictureListItem - a reference to the actual PictureListItem created, so we can move it and have access to it to pull it from the children
        public struct CreatedItem
        {
            public double y;
            public PictureListItem pictureListItem;
        }

        List<CreatedItem> CreatedItems = new List<CreatedItem>();

        public PictureWrapPanel()
        {
            Tap += PictureWrapPanel_Tap;
        }

        /// <summary>
        /// Calculates the item positions for the photo list.  This is used when the list is loaded for the first time,
        /// and every time a photo is added or removed
        /// </summary>
        public void CalculateItemPositions()
        {
            // Old tiles are always released, even when the new list is empty, so stale items never
            // stay on screen, and an empty list leaves no canvas height.
            ClearAllChildren();
            if (PhotoDataContext == null || PhotoDataContext.Count == 0)
            {
                this.Height = 0;
                return;
            }

            // Layout assigns X and Y into every model and returns the total canvas height.
            this.Height = PicturePlaceFluidCalculate.Build(PhotoDataContext, IsSimpleMode);

        }

        /// <summary>
        /// Populates up and down from the given position with appropriate photos and containers.  This would usually
        /// be called when the view has scrolled to a new position and we need to make some photos appear/disappear or rearrange
        /// </summary>
        /// <param name="pos">The position.</param>
        public void Populate(double pos, double viewportHeight)
        {
            _pos = pos;
            if (PhotoDataContext == null || PhotoDataContext.Count == 0)
            {
                return;
            }

            // Removal runs first so the created range reflects only kept tiles before gaps are
            // filled.
            RemoveItems(pos, viewportHeight);
            AddItems(pos, viewportHeight);
        }

        void AddItems(double pos, double viewportHeight)
        {
            // here we will look at the current view port and compute the min & max y coordinates we need to fill
            double neededMinY = pos - TopExtent;
            double neededMaxY = pos + viewportHeight + BottomExtent;
            // The needed band is clamped to the canvas, 0..Height.
            if (neededMinY < 0)
            {
                neededMinY = 0;
            }
            if (neededMaxY > this.Height)
            {
                neededMaxY = this.Height;
            }

            // Now that we know what portion of the canvas is onscreen we know in general what pictures we will need.
            // We can check if we already created them, and actually create them for we don't already have them

            // If we don't have any created items currently, create the requested set
            if (!CreatedItems.Any())
            {
                PhotoDataContext.Where(o => o.Y >= neededMinY && o.Y <= neededMaxY).ToList().ForEach(delegate(IModel o)
                {
                    CreateItem(o);
                });
            }
            else
            {
                // figure out what items are already created and figure out what areas we need to create new items within
                double populatedMinY = CreatedItems.First().y; // *and* this must be the position of the first created item as we have all items between the extents
                double populatedMaxY = populatedMinY;
                foreach (CreatedItem item in CreatedItems)
                {
                    if (item.y > populatedMaxY)
                    {
                        populatedMaxY = item.y;
                    }
                    if (item.y < populatedMinY)
                    {
                        populatedMinY = item.y;
                    }
                }

                if (neededMinY >= populatedMinY && neededMaxY <= populatedMaxY)
                {
                    // No new items need to cover the existing set - we're done with this routine
                    return;
                }

                if (neededMinY < populatedMinY)
                {
                    // we need to create new items ABOVE the current list
                    PhotoDataContext.Where(o => o.Y >= neededMinY && o.Y < populatedMinY).ToList().ForEach(delegate(IModel o)
                    {
                        CreateItem(o);
                    });
                }

                if (neededMaxY > populatedMaxY)
                {
                    // we need to create new items BELOW the current list, so find the given models and create them
                    PhotoDataContext.Where(o => o.Y > populatedMaxY && o.Y <= neededMaxY).ToList().ForEach(delegate(IModel o)
                    {
                        CreateItem(o);
                    });
                }
            }
        }

        void CreateItem(IModel model)
        {
            PictureListItem newItem = new PictureListItem
            {
                MoveControlX = model.X,
                MoveControlY = model.Y,
            };

            ControlProperties(model, newItem);

            Children.Add(newItem);

            // The y is stored with the tile so removal can test position without reading the
            // model.
            CreatedItems.Add(new CreatedItem()
            {
                y = model.Y,
                pictureListItem = newItem
            });
        }

        void RemoveItems(double pos, double viewportHeight)
        {
            // if we don't have any created items, there is nothing to do
            if (CreatedItems.Count == 0)
            {
                return;
            }

            // here we are similar to the AddItems routine but reversed:  we will look at the current view port and compute
            // the min & max y coordinates we have *passed* so we can delete items we no longer need
            double neededMinY = pos - TopExtent;
            double neededMaxY = pos + viewportHeight + BottomExtent;
            if (neededMinY < 0)
            {
                neededMinY = 0;
            }
            if (neededMaxY > this.Height)
            {
                neededMaxY = this.Height;
            }

            // check for exiting items and delete as we go; note if the current collection of items already fits within the bounds of
            // the view port we do not need to take any actions, so we don't enumerate

            List<CreatedItem> removedItems = new List<CreatedItem>();
            // Tiles outside the kept band are released; removal is collected first because
            // CreatedItems cannot change while it is enumerated.
            foreach (CreatedItem createdItem in CreatedItems.Where(o => o.y < neededMinY || o.y > neededMaxY))
            {
                // Source and Model are cleared so a removed tile holds no image and tap handling
                // ignores it.
                createdItem.pictureListItem.thumbnail.Source = null;
                createdItem.pictureListItem.Model = null;
                Children.Remove(createdItem.pictureListItem);
                removedItems.Add(createdItem);
            }

            // clean up any memory of those items, since we could again need to recreate them later
            foreach (CreatedItem createdItem in removedItems)
            {
                CreatedItems.Remove(createdItem);
            }

            removedItems = null;
        }

        private void PictureWrapPanel_Tap(object sender, GestureEventArgs e)
        {
            PictureWrapPanel panel = sender as PictureWrapPanel;
            if (panel != null)
            {
                // Walks up from the hit element to the enclosing tile, since taps land on its
                // inner parts.
                for (FrameworkElement item = e.OriginalSource as FrameworkElement; item != null; item = item.Parent as FrameworkElement)
                {
                    if (item is PictureListItem)
                    {
                        PictureListItem tappedItem = item as PictureListItem;

                        IModel model = tappedItem.Model;

                        // A tile with no model has been released and is not recorded as tapped.
                        if (model == null) break;

                        LastPictureListItemTap = tappedItem;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all children, because the list has changed and we no longer want the old items displayed.
        /// We do this by 1) releasing the data of every created photo item, and 2) deleting everything that's already been created
        /// </summary>
        public void ClearAllChildren()
        {
            // first release the data of all existing photoitems
            foreach (UIElement child in Children)
            {
                // some elements on the children collection might not be photoitems,
                // so check the cast here and release it whenever it is a photoitem
                PictureListItem pictureListItem = child as PictureListItem;
                if (pictureListItem != null)
                {
                    pictureListItem.thumbnail.Source = null;
                    pictureListItem.Model = null;
                    pictureListItem.DataContext = null;

                }
            }

            // now wipe out all the saved details since the main set of pictures/containers has changed: we will be recreating the controls from scratch 
            CreatedItems.Clear();

            // CreatedItems and Children are cleared together so the bookkeeping always matches
            // what is on the canvas.
            Children.Clear();

        }

        /// <summary>
        /// Sets the size and data of a photo object
        /// </summary>
        /// <param name="model">The data model of the item.</param>
        /// <param name="item">Photo control (picture or container).</param>
        static void ControlProperties(IModel model, PictureListItem item)
        {
            if (model.Container == false)
            {
                // Photos are one cell, SINGLEHEIGHT square.
                item.Width = PictureSettings.SINGLEHEIGHT;
              
                item.Height = PictureSettings.SINGLEHEIGHT;
            }
            else
            {
                item.Width = PictureSettings.GROUPHEIGHT;
                item.Height = PictureSettings.GROUPHEIGHT;

            }

            // Name is taken from the model ID; duplicate IDs give duplicate names on the canvas.
            item.Name = model.ID.ToString();

            item.Model = model;
            item.DataContext = item.Model;
        }

        /// <summary>
        /// Selected photos or groups.
        /// </summary>
        /// <param name="onlyGroups">if set to <c>true</c> then get just collections.</param>
        /// <returns>Selected models.</returns>
        public List<IModel> SelectedModels(bool onlyGroups)
        {
            // find the selected items
            List<IModel> models = new List<IModel>();

            // PhotoDataContext must not be null here, or Where throws.
            foreach (IModel item in PhotoDataContext.Where(o => o.Selected == true))
            {
                // add them to a models list
                if (onlyGroups)
                {
                    if (item.Container)
                    {
                        models.Add(item);
                    }
                }
                else
                {
                    models.Add(item);
                }
            }
            return models;
        }

        /// <summary>
        /// Determines whether any item is selected.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if there are any selected items, otherwise <c>false</c>
        /// </returns>
        public bool IsAnyItemSelected()
        {
            // Throws if PhotoDataContext is null.
            return PhotoDataContext.Any(o => o.Selected == true);
        }
    }
}
