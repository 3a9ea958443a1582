/*
 * Asset holding a serialized tree; Load replaces it with a deep copy of another asset's tree.
 */
using UnityEngine;

public class BTreeObject : ScriptableObject 
{
	public BTree.Tree Tree { get { return m_tree; } }
	
	public void Load (BTreeObject tree)
	{
		m_tree = new BTree.Tree(tree.Tree);
	}

	#region Internal Data
	
	[SerializeField] private BTree.Tree m_tree;
	
	#endregion Internal Data
} 
