/*
 * Extends ObservableCollection so that a property change inside any held item is reported as a
 * collection change. Items are hooked to ItemPropertyChanged through CollectionChanged as they
 * enter. They are unhooked as they leave or when the list is cleared.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System;

namespace ResourceManagement
{
	public sealed class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		public TrulyObservableCollection()
		{
			// Subscribed before any item is added, so the items passed to the other constructor
			// get hooked too.
			CollectionChanged += FullObservableCollectionCollectionChanged;
		}


		public TrulyObservableCollection(IEnumerable<T> pItems) : this()
		{
			foreach (var item in pItems)
			{
				this.Add(item);
			}
		}

		private void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Object item in e.NewItems)
				{
					((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
				}
			}
			if (e.OldItems != null)
			{
				foreach (Object item in e.OldItems)
				{
					((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Clear raises Reset without the old items, so they are unhooked here first.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (var item in this)
			{
				item.PropertyChanged -= ItemPropertyChanged;
			}
			base.ClearItems();
		}

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Raises a Replace with the same item as old and new, at its index. IndexOf finds the
			// first match, so an item held twice reports that first index, once per subscription.
			NotifyCollectionChangedEventArgs a = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender));
			OnCollectionChanged(a);
		}
	}
}
