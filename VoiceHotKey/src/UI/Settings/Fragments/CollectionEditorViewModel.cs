/*
 * Keeps an editable list of item view models that ends in an empty placeholder row after Init,
 * after each Remove and after any item property change, so the user can always type into a fresh
 * row. Subclasses fill the list in InitInternal through AddItem and supply blank rows through
 * CreateEmpty. While IsInit is set, OnAdded and item change reactions are suppressed. Removal
 * reindexes the rows and drops empty rows that are not last.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using DynamicData;
using ReactiveUI;

namespace VoiceHotKey.UI.Settings.Fragments
{
	public abstract class CollectionEditorViewModel<TItemViewModel> : ReactiveObject, IDisposable
		where TItemViewModel : ICollectionItem
	{
		protected abstract void InitInternal();
		protected abstract TItemViewModel CreateEmpty();
		/// <summary>
		/// True only inside Init; AddItem and ItemOnPropertyChanged check it to skip the subclass
		/// hooks while the list is being loaded.
		/// </summary>
		protected bool IsInit { get; set; }

		public CollectionEditorViewModel()
		{
			RemoveCommand = ReactiveCommand.Create<TItemViewModel>( Remove );
			Items = new ObservableCollection<TItemViewModel>();
		}

		protected void Clear()
		{
			foreach( var itemViewModel in Items )
			{
				itemViewModel.PropertyChanged -= ItemOnPropertyChanged;
			}
			Items.Clear();
		}

		protected void Init()
		{
			IsInit = true;
			InitInternal();
			// Guarantees a trailing blank row after loading, including when InitInternal added
			// nothing.
			AddEmptyIfNeeded();
			IsInit = false;
		}

		public ReactiveCommand<TItemViewModel, Unit> RemoveCommand { get; }

		public ObservableCollection<TItemViewModel> Items { get; }

		public void Remove( TItemViewModel item )
		{
			item.PropertyChanged -= ItemOnPropertyChanged;
			Items.Remove( item );
			OnRemoved( item );
			// Runs before reindexing so a newly added placeholder also gets its correct Index.
			AddEmptyIfNeeded();
			UpdateIndexes();
			RemoveEmptyIfNeeded();
		}

		protected virtual void OnRemoved( TItemViewModel item )
		{
		}

		void RemoveEmptyIfNeeded()
		{
			// The last row is skipped because it is the placeholder that is meant to stay empty.
			foreach( var itemViewModel in Items.Take( Items.Count - 1 ) )
			{
				if( itemViewModel.IsEmpty )
				{
					// Remove modifies Items and calls this method again, so the loop breaks
					// instead of continuing an enumeration over a changed collection.
					Remove( itemViewModel );
					RemoveEmptyIfNeeded();
					break;
				}
			}
		}

		void UpdateIndexes()
		{
			for( var index = 0; index < Items.Count; index++ )
			{
				Items[index].Index = index;
			}
		}

		protected void AddItem( TItemViewModel item )
		{
			// Index is the position the item is about to take, e.g. 3 for a list that already
			// holds three rows.
			item.Index = Items.Count;
			item.PropertyChanged += ItemOnPropertyChanged;
			Items.Add( item );
			if( IsInit )
			{
				return;
			}
			OnAdded( item );
		}

		protected virtual void OnAdded( TItemViewModel item )
		{
		}

		void ItemOnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if( sender is not TItemViewModel item )
			{
				return;
			}
			if( IsInit )
			{
				return;
			}
			OnItemPropertyChanged( item );
			// Typing into the trailing blank row makes it non-empty, so another blank row is
			// appended after it.
			AddEmptyIfNeeded();
		}

		protected virtual void OnItemPropertyChanged( TItemViewModel item )
		{
		}

		void AddEmptyIfNeeded()
		{
			if( Items.Count == 0 )
			{
				AddEmpty();
				return;
			}
			// With rows [A, blank] nothing is added, and with [A] a blank row is appended.
			if( Items.Last().IsEmpty )
			{
				return;
			}
			AddEmpty();
		}

		public void AddEmpty()
		{
			AddItem( CreateEmpty() );
		}

		public void Dispose()
		{
			foreach( var itemViewModel in Items )
			{
				itemViewModel.PropertyChanged -= ItemOnPropertyChanged;
			}
			DoDispose();
		}

		protected virtual void DoDispose()
		{
		}
	}
}
