/*
 * Holds one meter version's data for data binding: version number, meter id and number, start
 * quantity, install time, and a nested collection of further items. Each scalar setter compares
 * against the stored value and raises PropertyChanged only on a real change, while Items raises it
 * on every assignment. GetCopy returns a shallow clone that shares the original's Items collection
 * and PropertyChanged subscribers.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Shared.ViewModels
{
    public class VersionItemViewModel : INotifyPropertyChanged
    {
        #region Bindings
        private int _versionNr;
        public int VersionNr
        {
            get
            {
                return _versionNr;
            }
            set
            {
                if (!value.Equals(_versionNr))
                {
                    _versionNr = value;
                    NotifyPropertyChanged("VersionNr");
                }
            }
        }
        private int _meter_Id;
        public int Meter_Id
        {
            get
            {
                return _meter_Id;
            }
            set
            {
                if (!value.Equals(_meter_Id))
                {
                    _meter_Id = value;
                    NotifyPropertyChanged("Meter_Id");
                }
            }
        }
        private string _meterNr;
        public string MeterNr
        {
            get
            {
                return _meterNr;
            }
            set
            {
                // The static string.Equals accepts null on either side, and it compares ordinally,
                // so a change in letter case alone counts as a change.
                if (!string.Equals(value, _meterNr))
                {
                    _meterNr = value;
                    NotifyPropertyChanged("MeterNr");
                }
            }
        }
        private double _startQuantity;
        public double StartQuantity
        {
            get
            {
                return _startQuantity;
            }
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN twice notifies only
                // once, whereas the != operator would report a change each time.
                if (!value.Equals(_startQuantity))
                {
                    _startQuantity = value;
                    NotifyPropertyChanged("StartQuantity");
                }
            }
        }
        private DateTime _installTime;
        public DateTime InstallTime
        {
            get
            {
                return _installTime;
            }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in Kind is
                // treated as unchanged and raises no notification.
                if (value != _installTime)
                {
                    _installTime = value;
                    NotifyPropertyChanged("InstallTime");
                }
            }
        }
        private ObservableCollection<VersionItemViewModel> _items;
        public ObservableCollection<VersionItemViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // There is no equality check here, so assigning the same collection again still
                // notifies bindings.
                _items = value;
                NotifyPropertyChanged("Items");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // the last subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public VersionItemViewModel GetCopy()
        {
            return (VersionItemViewModel)this.MemberwiseClone();
        }
    }
}
