/*
 * Holds one relation record for data binding. It has an id, a title, a description, an image path
 * and eight integer meter ids, and each of their properties raises PropertyChanged only when the
 * new value differs from the stored one. The Items collection lets a record hold child records of
 * the same type. GetCopy makes a shallow duplicate, and ToString returns the title for controls
 * that show objects as text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Shared.ViewModels
{
	public class RelationItemViewModel : INotifyPropertyChanged
	{
		#region PRIVAT FIELDS

		private int _relation_Id;
		private string _title;
		private string _description;
		private string _imagePath;
		private int _meter1_Id;
		private int _meter2_Id;
		private int _meter1b_Id;
		private int _meter2b_Id;
		private int _meter1c_Id;
		private int _meter2c_Id;
		private int _meter1d_Id;
		private int _meter2d_Id;

		/// <summary>
		/// Child records of the same type; this field stays null until Items is assigned.
		/// </summary>
		private ObservableCollection<RelationItemViewModel> _items;

		#endregion PRIVAT FIELDS

		#region PUBLIC PROPERTYS

		public int Relation_Id
		{
			get { return _relation_Id; }
			set {
				// Comparing first means that assigning an equal value (setting 5 when the id is
				// already 5) raises no event and so triggers no binding refresh.
				if (!value.Equals(_relation_Id))
				{
					_relation_Id = value;
					NotifyPropertyChanged("Relation_Id");
				}
			}
		}

		public string Title
		{
			get { return _title; }
			set {
				// String != compares contents, so assigning an equal string built elsewhere raises
				// nothing, and neither does assigning null over null.
				if (value != _title)
				{
					_title = value;
					NotifyPropertyChanged("Title");
				}
			}
		}

		public string Description
		{
			get { return _description; }
			set {
				if (value != _description)
				{
					_description = value;
					NotifyPropertyChanged("Description");
				}
			}
		}

		public string ImagePath
		{
			get { return _imagePath; }
			set
			{
				if (value != _imagePath)
				{
					_imagePath = value;
					NotifyPropertyChanged("ImagePath");
				}
			}
		}


		/// <summary>
		/// All eight meter id properties follow the same compare-then-notify pattern as
		/// Relation_Id.
		/// </summary>
		public int Meter1_Id
		{
			get { return _meter1_Id; }
			set
			{
				if (!value.Equals(_meter1_Id))
				{
					_meter1_Id = value;
					NotifyPropertyChanged("Meter1_Id");
				}
			}
		}

		public int Meter2_Id
		{
			get { return _meter2_Id; }
			set
			{
				if (!value.Equals(_meter2_Id))
				{
					_meter2_Id = value;
					NotifyPropertyChanged("Meter2_Id");
				}
			}
		}

		public int Meter1b_Id
		{
			get { return _meter1b_Id; }
			set
			{
				if (!value.Equals(_meter1b_Id))
				{
					_meter1b_Id = value;
					NotifyPropertyChanged("Meter1b_Id");
				}
			}
		}

		public int Meter2b_Id
		{
			get { return _meter2b_Id; }
			set
			{
				if (!value.Equals(_meter2b_Id))
				{
					_meter2b_Id = value;
					NotifyPropertyChanged("Meter2b_Id");
				}
			}
		}

		public int Meter1c_Id
		{
			get { return _meter1c_Id; }
			set
			{
				if (!value.Equals(_meter1c_Id))
				{
					_meter1c_Id = value;
					NotifyPropertyChanged("Meter1c_Id");
				}
			}
		}

		public int Meter2c_Id
		{
			get { return _meter2c_Id; }
			set
			{
				if (!value.Equals(_meter2c_Id))
				{
					_meter2c_Id = value;
					NotifyPropertyChanged("Meter2c_Id");
				}
			}
		}

		public int Meter1d_Id
		{
			get { return _meter1d_Id; }
			set
			{
				if (!value.Equals(_meter1d_Id))
				{
					_meter1d_Id = value;
					NotifyPropertyChanged("Meter1d_Id");
				}
			}
		}

		public int Meter2d_Id
		{
			get { return _meter2d_Id; }
			set
			{
				if (!value.Equals(_meter2d_Id))
				{
					_meter2d_Id = value;
					NotifyPropertyChanged("Meter2d_Id");
				}
			}
		}




		public ObservableCollection<RelationItemViewModel> Items
		{
			get { return _items; }
			// Unlike the other properties, assignment neither compares nor raises PropertyChanged,
			// so a binding only sees a replaced collection when it reads the property again.
			set { _items = value; }
		}





		#endregion PUBLIC PROPERTYS

		#region PROPERTY CHANGED HANDLER

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propertyName)
		{
			// The null check skips raising the event when nothing has subscribed.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion PROPERTY CHANGED HANDLER

		#region PUBLIC METHODS

		public RelationItemViewModel GetCopy()
		{
			// MemberwiseClone is shallow, so the copy shares the original's Items collection
			// instance and its PropertyChanged handlers, and changes to the copy notify the
			// original's listeners with the copy as sender.
			return (RelationItemViewModel)this.MemberwiseClone();
		}

		#endregion PUBLIC METHODS

		#region USER INTERFACE UPDATE METHODS

		public override string ToString()
		{
			// Returns null when Title has never been set.
			return this.Title;
		}

		#endregion USER INTERFACE UPDATE METHODS
	}
}
