/*
 * Holds one display item for data binding: an id, title, subtitle, description, content and image
 * path, plus a child collection that can nest further items. Each text setter stores a changed
 * value and raises PropertyChanged. Replacing Items raises nothing, though the
 * ObservableCollection still reports its own adds and removals. GetCopy gives a shallow copy that
 * shares the same Items collection and PropertyChanged subscribers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VELROREN.ViewModels
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _uniqueId;
        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                // Setters compare with the string operator, so null is taken as any other
                // value; unchanged values raise no notification.
                if (value != _uniqueId)
                {
                    _uniqueId = value;
                    NotifyPropertyChanged("UniqueId");
                }
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (value != _title)
                {
                    // The field is updated before notifying, so handlers that read Title see the
                    // new text.
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private string _subtitle;
        public string Subtitle
        {
            get
            {
                return _subtitle;
            }
            set
            {
                if (value != _subtitle)
                {
                    _subtitle = value;
                    NotifyPropertyChanged("Subtitle");
                }
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        private string _content;
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                if (value != _content)
                {
                    _content = value;
                    NotifyPropertyChanged("Content");
                }
            }
        }

        private string _imagePath;
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                if (value != _imagePath)
                {
                    // Stored as given; nothing here checks that the path exists.
                    _imagePath = value;
                    NotifyPropertyChanged("ImagePath");
                }
            }
        }

        // Item Collection
        private ObservableCollection<ItemViewModel> _items;
        /// <summary>
        /// Each child is itself an ItemViewModel with its own Items, so the items can form a tree
        /// of any depth.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items
        {
            get { return _items; }
            set
            {
                // Assigning a new collection raises no PropertyChanged, so a view bound to the old
                // collection keeps showing it.
                _items = value;
            }
        }

        // INotifyPropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify PropertyChanged Subscribers
        private void NotifyPropertyChanged(string propertyName)
        {
            // Without subscribers no event is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public ItemViewModel GetCopy()
        {
                // Adding to the copy's Items also adds to the original's, because both point to
                // the same collection.
                return (ItemViewModel)this.MemberwiseClone();
        }

    }
}
