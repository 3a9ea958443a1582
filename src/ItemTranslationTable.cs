using System;
using System.Collections.Generic;
using UnityEngine;


	//Itemtranslations are to lazy to allow developers to swap the definition of one item for another. Assume that this will only happen once per gamesave. 
	//With a translation we can eliminate the old item id from the save forever.
public class ItemTranslationTable : ScriptableObject
{
	/// <summary>
	/// One mapping from an old item type to a new one. An empty target means the item is removed
	/// with no replacement.
	/// </summary>
	[Serializable]
	public class ItemTranlationItem
	{
		public string sourceItemType;
		/// <summary>
		/// The editor-side object references are not saved. Only the type strings persist.
		/// </summary>
		[NonSerialized]
		public ScriptableObject sourceItemTypeEditor;

		public string targetItemType;
		[NonSerialized]
		public ScriptableObject targetItemTypeEditor;
	}

	/// <summary>
	/// Holds editor fold-out state for each list entry.
	/// </summary>
	public Dictionary<object, bool> _editorListItemStates = new Dictionary<object, bool>();
	public List<ItemTranlationItem> list = new List<ItemTranlationItem>();
}
