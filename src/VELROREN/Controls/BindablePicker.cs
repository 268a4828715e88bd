/*
 * Turns a Xamarin.Forms Picker into a bindable list control: assigning ItemsSource rebuilds the
 * displayed strings, and SelectedItem and SelectedIndex are kept in step with each other. When
 * ItemsSource changes, each item's text is read through the DisplayMember property (found by
 * reflection) or through ToString. A user pick raises SelectedIndexChanged, which sets
 * SelectedItem. Setting SelectedItem runs a change callback that looks up the matching
 * SelectedIndex. The shared _bDontSynchronize flag keeps that round trip from echoing back.
 * SelectedText and SelectedValue read the chosen item again through DisplayMember or ValueMember.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using VELROREN.ViewModels;
using Xamarin.Forms;

namespace VELROREN.Controls
{
	public class BindablePicker : Picker
		{
	    public BindablePicker()
	    {
	        SelectedIndexChanged += OnSelectedIndexChanged;
	    }
	    /// <summary>
	    /// Matched case-insensitively against item property names; when empty, items are shown
	    /// through ToString. It is read only when ItemsSource changes, so it must be set before
	    /// ItemsSource to take effect.
	    /// </summary>
	    public string DisplayMember { get; set; }
	    /// <summary>
	    /// Read only by SelectedValue.
	    /// </summary>
	    public string ValueMember { get; set; }
	    public IEnumerable ItemsSource {
	        get { return (IEnumerable)GetValue(ItemsSourceProperty); }
	        set { SetValue(ItemsSourceProperty, value); }
	    }
	    public object SelectedItem {
	        get { return GetValue(SelectedItemProperty); }
	        set { SetValue(SelectedItemProperty, value); }
	    }
	    /// <summary>
	    /// Every change runs OnItemsSourceChanged, which clears and refills Items.
	    /// </summary>
	    public static BindableProperty ItemsSourceProperty =
	        BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(BindablePicker), null, BindingMode.OneWay, null, OnItemsSourceChanged);

	    /// <summary>
	    /// Every change runs OnSelectedItemChanged, which moves SelectedIndex to the matching item.
	    /// </summary>
	    public static BindableProperty SelectedItemProperty =
	        BindableProperty.Create("SelectedItem", typeof(object), typeof(BindablePicker), null, BindingMode.OneWay, null, OnSelectedItemChanged);

	    /// <summary>
	    /// Text of the chosen item read from its DisplayMember property, or the displayed string
	    /// when no DisplayMember is set; null when nothing is chosen or the lookup fails.
	    /// </summary>
	    public string SelectedText {
	        get {
	            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
	                return null;
	            if (string.IsNullOrEmpty(DisplayMember))
	                return Items[SelectedIndex];
	            try {
	                // Only an ObservableCollection<ItemViewModel> or a System.Linq query result is
	                // read here; any other source falls through to null.
	                if (ItemsSource is ObservableCollection<ItemViewModel>)
	                {
	                    var collection = ItemsSource as ObservableCollection<ItemViewModel>;
	                    var property = collection[SelectedIndex].GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, DisplayMember, StringComparison.OrdinalIgnoreCase));
	                    if (property != null)
	                        return property.GetValue(collection[SelectedIndex]).ToString();
	                }
	                else if (ItemsSource.GetType().Namespace == "System.Linq")
	                {
	                    // If the query does not yield ItemViewModel objects, the as-cast gives
	                    // null, ElementAt throws, and the catch returns null.
	                    var collection = ItemsSource as System.Collections.Generic.IEnumerable<ItemViewModel>;
	                    var property = collection.ElementAt(SelectedIndex).GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, DisplayMember, StringComparison.OrdinalIgnoreCase));
	                    if (property != null)
	                        return property.GetValue(collection.ElementAt(SelectedIndex)).ToString();
	                }
	            } catch {
	                // Return null intentionaly
	            }
	            return null;
	        }
	    }
	    /// <summary>
	    /// Value of the chosen item's ValueMember property as text; same source rules and null
	    /// cases as SelectedText.
	    /// </summary>
	    public string SelectedValue {
	        get {
	            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
	                return null;
	            // With no ValueMember the index itself is returned, e.g. "2" for the third entry.
	            if(string.IsNullOrEmpty(ValueMember))
	                return SelectedIndex.ToString();
	            try {
	                if (ItemsSource is ObservableCollection<ItemViewModel>)
	                {
	                    var collection = ItemsSource as ObservableCollection<ItemViewModel>;
	                    var property = collection[SelectedIndex].GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, ValueMember, StringComparison.OrdinalIgnoreCase));
	                    if (property != null)
	                        return property.GetValue(collection[SelectedIndex]).ToString();
	                }
	                else if (ItemsSource.GetType().Namespace == "System.Linq")
	                {
	                    var collection = ItemsSource as System.Collections.Generic.IEnumerable<ItemViewModel>;
	                    var property = collection.ElementAt(SelectedIndex).GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, ValueMember, StringComparison.OrdinalIgnoreCase));
	                    if (property != null)
	                        return property.GetValue(collection.ElementAt(SelectedIndex)).ToString();
	                }
	            } catch {
	                // Return null intentionaly
	            }
	            return null;
	        }
	    }
	    /// <summary>
	    /// Rebuilds the displayed strings in source order; a null source leaves the picker empty.
	    /// </summary>
	    private static void OnItemsSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
	    {
	        var picker = bindable as BindablePicker;
	        picker.Items.Clear();
	        if (newvalue != null)
	            foreach (var item in (IEnumerable)newvalue)
	            {
	                if(string.IsNullOrEmpty(picker.DisplayMember))
	                    picker.Items.Add(item.ToString());
	                else
	                {
	                    var property = item.GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, picker.DisplayMember, StringComparison.OrdinalIgnoreCase));
	                    // An item lacking the member adds no entry, so picker positions match
	                    // source positions only while every item has it.
	                    if(property != null)
	                        picker.Items.Add(Convert.ToString(property.GetValue(item)));
	                }
	            }
	    }
	    /// <summary>
	    /// Set while SelectedItem and SelectedIndex update each other, so the index-changed handler
	    /// skips its own sync.
	    /// </summary>
	    private bool _bDontSynchronize = false;
	    private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
	    {
						if (!_bDontSynchronize)
						{
							// Covers -1, which means nothing is chosen.
							if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
			                SelectedItem = null;
			            else if (string.IsNullOrEmpty(DisplayMember))
			                SelectedItem = Items[SelectedIndex];
			            else
			            {
			                try
			                {
			                		// Raised before SelectedItem is assigned: its callback then
			                		// sets SelectedIndex, and this flag stops that change from
			                		// re-entering here. The finally block lowers it even if the
			                		// lookup throws.
			                		_bDontSynchronize = true;
			                    if (ItemsSource is ObservableCollection<ItemViewModel>)
			                    {
			                        var collection = ItemsSource as ObservableCollection<ItemViewModel>;
			                        SelectedItem = collection[SelectedIndex];
			                    }
			                    else if (ItemsSource.GetType().Namespace == "System.Linq")
			                    {
			                        var collection = ItemsSource as System.Collections.Generic.IEnumerable<ItemViewModel>;
			                        SelectedItem = collection.ElementAt(SelectedIndex);
			                    }
			                    else
			                    {
			                        // Any other source is read as a plain IEnumerable, so a list of
			                        // value types gives its boxed item as well.
			                        SelectedItem = ItemsSource.Cast<object>().ElementAt(SelectedIndex);
			                    }
			                }
			                catch
			                {
			                }
			                finally {
			                		_bDontSynchronize = false;
			                }
			            }
						}			
	    }
	    /// <summary>
	    /// A null new value leaves SelectedIndex unchanged.
	    /// </summary>
	    private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
	    {
	        var picker = bindable as BindablePicker;
	        // Without DisplayMember, Items holds ToString texts, so the new value is found by its
	        // ToString; an absent text gives IndexOf -1, clearing the choice.
	        if (newvalue != null)
	            if (string.IsNullOrEmpty(picker.DisplayMember))
	                picker.SelectedIndex = picker.Items.IndexOf(newvalue.ToString());
	            else
	                if (picker.ItemsSource != null)
			            {
			                try
			                {
				                if (picker.ItemsSource is ObservableCollection<ItemViewModel>)
				                {
				                    var collection = picker.ItemsSource as ObservableCollection<ItemViewModel>;
				                    var selected = picker.SelectedItem as ItemViewModel;
				                    if(collection.Contains(picker.SelectedItem))
			                    	{
			                    		// Suppresses the index-changed handler so it does not set
			                    		// SelectedItem again from the new index.
			                    		picker._bDontSynchronize = true;
				                    	picker.SelectedIndex = collection.IndexOf(selected);
			                    	}
				                    else
				                    	picker.SelectedIndex = -1;
				                }
				                else if (picker.ItemsSource.GetType().Namespace == "System.Linq")
				                {
				                    var collection = picker.ItemsSource as System.Collections.Generic.IEnumerable<ItemViewModel>;
				                    var selected = picker.SelectedItem as ItemViewModel;
				                    if(collection.Contains(picker.SelectedItem))
			                    	{
			                    		picker._bDontSynchronize = true;
				                    	// The query is enumerated again into a list so that
				                    	// IndexOf can give its position.
				                    	picker.SelectedIndex = collection.ToList().IndexOf(selected);
			                    	}
				                    else
				                    	picker.SelectedIndex = -1;
				                }
				                else
				                {
				                    // Any other source, such as a list of objects, is searched
				                    // as a plain IEnumerable.
				                    var collection = picker.ItemsSource.Cast<object>().ToList();
				                    // Contains and IndexOf use Equals, so an equal but distinct
				                    // object still selects its entry.
				                    if(collection.Contains(newvalue))
			                    	{
			                    		picker._bDontSynchronize = true;
				                    	picker.SelectedIndex = collection.IndexOf(newvalue);
			                    	}
				                    else
				                    	picker.SelectedIndex = -1;
				                }
			                }
			                catch
			                {
			                }	
			                finally {
			                		// Always lowered, even when the lookup throws, so later user
			                		// picks sync again.
			                		picker._bDontSynchronize = false;
			                }
			            }	        
	    }
	    protected override void OnPropertyChanged(string propertyName = null)
	    {
	        base.OnPropertyChanged(propertyName);

	        // A new selection changes the shown text, so the control is measured again for its
	        // width.
	        if (propertyName == SelectedIndexProperty.PropertyName)
	        {
	            InvalidateMeasure();
	        }
	    }
	}
}
