/*
 * Wraps a list so that Add, Remove and Clear may be called from inside Foreach. While a Foreach
 * runs, the first change copies the list, so the running loop keeps its old list and does not
 * throw for a modified collection.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
	public class ListEnumerationManager<T>
	{
		/// <summary>
		/// True while some Foreach is walking the current _subList, and set back to false once a
		/// copy has been made.
		/// </summary>
		bool _isSubListBeingEnumerated = false;
		List<T> _subList = new List<T>();

		public void Foreach(Action<T> iterationFunc)
		{
			bool wasSubListBeingEnumerated = _isSubListBeingEnumerated;
			_isSubListBeingEnumerated = true;
			// Items added during this loop are not visited in this pass. Items removed during it
			// are still visited, because the loop walks the old list.
			foreach (T item in _subList) {
				iterationFunc(item);
			}
			// A nested Foreach gives back the flag it found, so an outer loop still going keeps
			// its copy-on-write protection.
			_isSubListBeingEnumerated = wasSubListBeingEnumerated;
		}

		public int Count
		{
			get
			{
				return _subList.Count;
			}
		}

		public void Add(T item)
		{
			replaceListIfBeingEnumerated();
			_subList.Add(item);
		}
		public void Remove(T item)
		{
			replaceListIfBeingEnumerated();
			_subList.Remove(item);
		}
		public void Clear()
		{
			replaceListIfBeingEnumerated();
			_subList.Clear();
		}

		private void replaceListIfBeingEnumerated()
		{
			// Copying once per loop is enough. After the swap, the running foreach holds the old
			// list, so later changes can go straight to the new one.
			if( _isSubListBeingEnumerated ) {
				_subList = new List<T>(_subList);
				_isSubListBeingEnumerated = false;
			}
		}
	}
}
