/*
 * A bindable list item with string fields, an integer count and a nested collection of child items
 * of the same type. Each scalar setter compares the new value with the stored one and raises
 * PropertyChanged only on a real change, so assigning the same value twice notifies once. Items
 * has no such logic: replacing the collection raises nothing, though an ObservableCollection still
 * reports its own adds and removes. GetCopy returns a shallow duplicate.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Shared.ViewModels
{
    public class MeterItemViewModel : INotifyPropertyChanged
    {
        private string _uniqueId;
        public string UniqueId
        {
            get { return _uniqueId; }
            set
            {
                // string.Equals also takes null, so a missing field is stored as null.
                if (!string.Equals(value, _uniqueId))
                {
                    _uniqueId = value;
                    this.NotifyPropertyChanged("UniqueId");
                }
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // string.Equals(string, string) is ordinal and case-sensitive, so changing "abc"
                // to "ABC" still raises a notification.
                if (!string.Equals(value, _title))
                {
                    _title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        private string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                if (!string.Equals(value, _subtitle))
                {
                    _subtitle = value;
                    this.NotifyPropertyChanged("Subtitle");
                }
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (!string.Equals(value, _description))
                {
                    _description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        private string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                if (!string.Equals(value, _content))
                {
                    _content = value;
                    this.NotifyPropertyChanged("Content");
                }
            }
        }

        private string _imagePath;
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (!string.Equals(value, _imagePath))
                {
                    _imagePath = value;
                    this.NotifyPropertyChanged("ImagePath");
                }
            }
        }

        private int _countDesc;
        public int CountDesc
        {
            get { return _countDesc; }
            set
            {
                // The field starts at 0, so assigning 0 to a fresh instance raises no event.
                if (!value.Equals(_countDesc))
                {
                    _countDesc = value;
                    this.NotifyPropertyChanged("CountDesc");
                }
            }
        }

        private ObservableCollection<MeterItemViewModel> _items;
        public ObservableCollection<MeterItemViewModel> Items
        {
            get { return this._items; }
            // Assigning a new collection here sends no PropertyChanged, so a binding already
            // attached to the old collection is not told about the swap.
            set { this._items = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Use MemberwiseClone to make a copy of the original MeterItemViewModel object
        public MeterItemViewModel GetCopy()
        {
            // The copy shares the same Items collection. The PropertyChanged delegate field is
            // copied too, so handlers subscribed to the original also receive change events raised
            // by the copy.
            return (MeterItemViewModel)this.MemberwiseClone();
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is skipped. The name passed must match the property
            // name exactly for a binding to react.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
