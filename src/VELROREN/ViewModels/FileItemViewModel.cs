/*
 * Holds one file entry for data binding: an id, a name and the raw bytes. Setting File_ID or
 * Filename to a different value raises PropertyChanged with that property's name. Filedata and
 * Items are stored without any notification. GetCopy makes a shallow copy, which shares the same
 * byte array, the same Items collection and the same PropertyChanged subscribers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VELROREN.ViewModels
{
    class FileItemViewModel : INotifyPropertyChanged
    {
        private string _file_ID;
        public string File_ID
        {
            get
            {
                return _file_ID;
            }
            set
            {
                // Equals is called on the new value, so value must not be null. Setting the first
                // value over a null field always counts as a change.
                if (!value.Equals(_file_ID))
                {
                    _file_ID = value;
                    NotifyPropertyChanged("File_ID");
                }
            }
        }

        private string _filename;
        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                // Same rule as File_ID: value must not be null, and an equal name raises nothing.
                if (!value.Equals(_filename))
                {
                    _filename = value;
                    NotifyPropertyChanged("Filename");
                }
            }
        }

        private byte[] _filedata;
        public byte[] Filedata
        {
            get
            {
                return _filedata;
            }
            set
            {
                // Stores the array reference itself without notifying, so bound views are not told
                // about new data.
                _filedata = value;
            }
        }

        // Item Collection
        private ObservableCollection<FileItemViewModel> _items;
        public ObservableCollection<FileItemViewModel> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
            }
        }

        // INotifyPropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify PropertyChanged Subscribers
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public FileItemViewModel GetCopy()
        {
            // MemberwiseClone copies references, so changing bytes in the copy's Filedata also
            // changes them in the original.
            return (FileItemViewModel)this.MemberwiseClone();
        }

    }
}
