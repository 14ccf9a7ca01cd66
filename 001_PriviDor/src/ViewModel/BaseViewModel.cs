/*
 * Provides property-change notification and single-item highlight tracking for view models.
 * SelectionChanged clears the current highlight, then marks one list entry as selected and
 * remembers it in SelectedItem, so that RemoveHighlight can clear it later.
 */
using PriviDor.DataModel;
using System.Collections.Generic;
using System.ComponentModel;
namespace PriviDor.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _recovering = false;
        public IModel SelectedItem = null;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public bool Recovering
        {
            get { return _recovering; }
            set
            {
                _recovering = value;
                NotifyPropertyChanged("Recovering");
            }
        }
        public void SelectionChanged<T>(int index, string sharedAlbum, string onScreenAlbum, List<T> list, int index1 = -100) where T : MediaObject
        {
            // Any index of -1 or above clears the old highlight, so -1 only deselects, while -2 or
            // lower keeps the current highlight untouched.
            if (index >= -1)
            {
                RemoveHighlight();
            }

            if (index < 0)
                return;

            if (sharedAlbum == onScreenAlbum)
            {
                // The default index1 of -100 means use index itself; otherwise index1 picks the
                // entry, so index 3 with index1 5 selects list[5].
                int newIndex = index1 == -100 ? index : index1;
                SelectedItem = list[newIndex];
                SelectedItem.Selected = true;
            }
        }
        public void RemoveHighlight()
        {
            if (null != SelectedItem)
            {
                SelectedItem.Selected = false;
                SelectedItem = null;
            }
        }
    }
}
