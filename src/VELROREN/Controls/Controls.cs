/*
 * Small Forms controls and helpers for the Android app. CustomSwitch carries a free string Tag,
 * and CustomDatePicker adds nothing to DatePicker. UnderlineEffect switches the UnderlineText
 * paint flag on the native Android TextView behind a label and turns it on again after each text
 * change. VisualTreeHelper walks a page's element tree by reflection over "Children" and "Content"
 * properties. It collects elements of a type, optionally only those held in fields of the parent
 * whose names contain a given text.
 */
using Android.Graphics;
using VELROREN;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELROREN.Controls
{
	public class CustomSwitch : Switch
	{
		public string Tag
		{
			get { return _sTag; }
			set { _sTag = value; }
		}
		/// <summary>
		/// Starts as an empty string, not null.
		/// </summary>
		string _sTag = "";

		public CustomSwitch()
		{
		}

	}

	public class CustomDatePicker : DatePicker
	{
		public CustomDatePicker()
		{
		}

	}

	/// <summary>
	/// Underlines label text on Android while attached and removes the underline when detached.
	/// </summary>
	public class UnderlineEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			SetUnderline(true);
		}

		protected override void OnDetached()
		{
			SetUnderline(false);
		}
		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);

			// Set again after each text change, so the underline holds for new text.
			if (args.PropertyName == Label.TextProperty.PropertyName
				|| args.PropertyName == Label.FormattedTextProperty.PropertyName)
			{
				SetUnderline(true);
			}
		}

		private void SetUnderline(bool underlined)
		{
			try
			{
				// If the native control is not a TextView, the cast throws and the error goes to
				// AppGlobal.ErrorHandler with no change made.
				var control = (Android.Widget.TextView)Control;

				if (underlined)
					control.PaintFlags |= PaintFlags.UnderlineText;
				else
					control.PaintFlags &= ~PaintFlags.UnderlineText;
			}
			catch (Exception ex)
			{
				AppGlobal.ErrorHandler(ex);
			}
		}
	}
	/// <summary>
	/// FindVisualChildren recurses depth-first, so nested matches are added before their container.
	/// One list is passed down and filled across all calls.
	/// </summary>
	public static class VisualTreeHelper
	{
		/// <summary>
		/// Collects the elements of a given type within the visual tree,
		/// starting with the element at a given position.
		/// </summary>
		/// <typeparam name="T">Type of the element that is being looked for.</typeparam>
		/// <param name="parentElement">The parent element.</param>
		/// <param name="whereSearch"></param>
		/// <param name="result">The result.</param>
		/// <param name="containsStringName">Name of the contains string.</param>
		/// <returns></returns>
		public static List<T> FindVisualChildren<T>(this VisualElement parentElement, VisualElement whereSearch, string containsStringName = null, List<T> result = null) 
		{
			result = result ?? new List<T>();
			try
			{
				var listProperty = whereSearch.GetType().GetRuntimeProperties();
				var content = listProperty.FirstOrDefault(w => (w.Name == "Content"));
				var children = listProperty.FirstOrDefault(w => (w.Name == "Children"));
				// Without Children, only Content is followed; an element with both is searched
				// through Children alone.
				if (children == null)
				{
					if (content != null)
					{
						var elementContent = content.GetValue(whereSearch) as VisualElement;
						if (elementContent != null)
							FindVisualChildren(parentElement, elementContent, containsStringName, result);
					}

					return result;
				}

				var list = children.GetValue(whereSearch) as System.Collections.IEnumerable;

				foreach (var item in list)
				{
					if (item is VisualElement)
						FindVisualChildren(parentElement, item as VisualElement, containsStringName, result);

					if (item is T)
					{
						if (!string.IsNullOrEmpty(containsStringName))
						{
							var isExistName = false;
							// With a name filter, an item is kept only if some field of
							// parentElement, whose name contains the text case-insensitively,
							// holds that same object by reference.
							var matchingFields = parentElement.GetType().GetRuntimeFields().Where(w => w.Name.ToLower().Contains(containsStringName.ToLower())).ToList();
							foreach (var field in matchingFields)
							{
								var fieldValue = field.GetValue(parentElement);
								if (fieldValue is T && fieldValue == item)
								{
									isExistName = true;
									break;
								}
							}

							if (!isExistName)
								continue;
						}

						var child = (T)item;
						result.Add(child);
					}
				}
				return result;
			}
			catch
			{
				// Any reflection or cast error ends the walk and returns what was collected so
				// far.
				return result;
			}
		}
	}
}
