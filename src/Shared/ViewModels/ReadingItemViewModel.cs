/*
 * Holds one reading or one derived statistics point for binding, and also serves as the row type
 * that sqlite-net fills from query columns matched by property name. Each value setter raises
 * PropertyChanged only when the new value differs from the stored one, and GetCopy gives a shallow
 * duplicate.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SQLite;
using VELROREN;
using VELROREN.Data;

namespace Shared.ViewModels
{
  /// <summary>
  /// Tabelle mit den Ablesungen
  /// </summary>
  public class ReadingItemViewModel : INotifyPropertyChanged
     {

     private int _meterReading_Id;
     public int MeterReading_Id
     {
       get
       {
         return _meterReading_Id;
       }
       set
       {
         if (value != _meterReading_Id)
         {
           _meterReading_Id = value;
           NotifyPropertyChanged("MeterReading_Id");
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
         if (value != _meter_Id)
         {
           _meter_Id = value;
           NotifyPropertyChanged("Meter_Id");
         }
       }
     }

     private int _versionNr;
     public int VersionNr
     {
       get
       {
         return _versionNr;
       }
       set
       {
         if (value != _versionNr)
         {
           _versionNr = value;
           NotifyPropertyChanged("VersionNr");
         }
       }
     }

     private double _meterQuantity;
     public double MeterQuantity
     {
       get
       {
         return _meterQuantity;
       }
       set
       {
         // Doubles are compared with Equals rather than !=, so assigning NaN over NaN raises no
         // event, whereas != would treat the two as different.
         if (!value.Equals(_meterQuantity))
         {
           _meterQuantity = value;
           NotifyPropertyChanged("MeterQuantity");
         }
       }
     }

     private DateTime _readingTime;
     public DateTime ReadingTime
     {
       get
       {
         return _readingTime;
       }
       set
       {
         if (value != _readingTime)
         {
           _readingTime = value;
           NotifyPropertyChanged("ReadingTime");
         }
       }
     }

     private double _consumption;
     public double Consumption
     {
       get
       {
         return _consumption;
       }
       set
       {
         if (!value.Equals(_consumption))
         {
           _consumption = value;
           NotifyPropertyChanged("Consumption");
         }
       }
     }

     private DateTime _cREATED_TIME;
     public DateTime CREATED_TIME
     {
       get
       {
         return _cREATED_TIME;
       }
       set
       {
         if (value != _cREATED_TIME)
         {
           _cREATED_TIME = value;
           NotifyPropertyChanged("CREATED_TIME");
         }
       }
     }

     /// <summary>
     /// There is no constructor, so Items is null until a caller assigns it, and its setter raises
     /// no PropertyChanged.
     /// </summary>
     private ObservableCollection<ReadingItemViewModel> _items;
     public ObservableCollection<ReadingItemViewModel> Items
     {
       get
       {
         return _items;
       }
       set
       {
         _items = value;
       }
     }






        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local so the null check and the call use one delegate.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
          PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
              handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public ReadingItemViewModel GetCopy()
        {
            // Shallow copy: Items still points to the same collection, and the copy starts with
            // the same PropertyChanged subscribers because the event's delegate field is copied as
            // well.
            return (ReadingItemViewModel)this.MemberwiseClone();
        }
    }
}
