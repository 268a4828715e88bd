/*
 * Represents one imported row for data binding: a row number and ten text columns, Col01 to Col10.
 * Each setter stores a changed value and raises PropertyChanged with the property's name;
 * assigning an equal value raises nothing. GetCopy returns a shallow copy, which also carries over
 * the current PropertyChanged subscribers.
 */
using System;
using System.ComponentModel;

namespace VELROREN.ViewModels
{
    public class ImportItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 0, so setting 0 on a new item raises no notification.
        /// </summary>
        private int _rowNumber;
        public int RowNumber
        {
            get
            {
                return _rowNumber;
            }
            set
            {
                // This is a plain value comparison: setting 5 twice raises exactly one
                // notification.
                if (value != _rowNumber)
                {
                    _rowNumber = value;
                    NotifyPropertyChanged("RowNumber");
                }
            }
        }

        /// <summary>
        /// Every column starts as null; setting null on a new item raises nothing, and setting ""
        /// does raise a notification.
        /// </summary>
        private string _col01;
        public string Col01
        {
            get
            {
                return _col01;
            }
            set
            {
                // Each column setter compares with the string operator, so null is taken as any
                // other value; equal values raise no notification.
                if (value != _col01)
                {
                    _col01 = value;
                    // The literal name must match the property name exactly; otherwise bound views
                    // listening for "Col01" would not refresh.
                    NotifyPropertyChanged("Col01");
                }
            }
        }

        private string _col02;
        public string Col02
        {
            get
            {
                return _col02;
            }
            set
            {
                if (value != _col02)
                {
                    _col02 = value;
                    // Like every column setter, this notifies only after the field is updated, so
                    // handlers that read Col02 see the new value.
                    NotifyPropertyChanged("Col02");
                }
            }
        }

        private string _col03;
        public string Col03
        {
            get
            {
                return _col03;
            }
            set
            {
                if (value != _col03)
                {
                    _col03 = value;
                    NotifyPropertyChanged("Col03");
                }
            }
        }

        private string _col04;
        public string Col04
        {
            get
            {
                return _col04;
            }
            set
            {
                if (value != _col04)
                {
                    _col04 = value;
                    NotifyPropertyChanged("Col04");
                }
            }
        }

        private string _col05;
        public string Col05
        {
            get
            {
                return _col05;
            }
            set
            {
                if (value != _col05)
                {
                    _col05 = value;
                    NotifyPropertyChanged("Col05");
                }
            }
        }

        private string _col06;
        public string Col06
        {
            get
            {
                return _col06;
            }
            set
            {
                if (value != _col06)
                {
                    _col06 = value;
                    // The column setters differ only in their field and notified name; a new
                    // column needs both to match its property.
                    NotifyPropertyChanged("Col06");
                }
            }
        }

        private string _col07;
        public string Col07
        {
            get
            {
                return _col07;
            }
            set
            {
                if (value != _col07)
                {
                    _col07 = value;
                    NotifyPropertyChanged("Col07");
                }
            }
        }

        private string _col08;
        public string Col08
        {
            get
            {
                return _col08;
            }
            set
            {
                if (value != _col08)
                {
                    _col08 = value;
                    NotifyPropertyChanged("Col08");
                }
            }
        }

        private string _col09;
        public string Col09
        {
            get
            {
                return _col09;
            }
            set
            {
                if (value != _col09)
                {
                    _col09 = value;
                    NotifyPropertyChanged("Col09");
                }
            }
        }

        private string _col10;
        public string Col10
        {
            get
            {
                return _col10;
            }
            set
            {
                if (value != _col10)
                {
                    _col10 = value;
                    // Col10 is the last column this row model holds.
                    NotifyPropertyChanged("Col10");
                }
            }
        }

        // INotifyPropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify PropertyChanged Subscribers
        private void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged is null until a handler subscribes, and the check skips raising the
            // event then.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public ImportItemViewModel GetCopy()
        {
            // Strings are immutable, so the copied column values are independent. The event's
            // delegate is copied too, so handlers attached to the original also hear changes made
            // to the copy.
            return (ImportItemViewModel)this.MemberwiseClone();
        }

    }
}
