/*
 * Stores terrain tiles as an asset, in two groups: ground tiles and linear tile lists, together
 * with a combined texture and its UV rectangles. AllTiles flattens both groups into one cached
 * list, and TileMatching returns indexes into that list. Invalidate drops the cache along with the
 * texture and rects. Matching treats a corner code of 0 as a wildcard on either side, but edge
 * codes must match exactly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class TerrainAtlas : ScriptableObject 
{
	public int m_outputSize = 1024;
	public string[] m_cornerTypes = new string[]{"Any"};
	public string[] m_edgeTypes = new string[0];

	[HideInInspector]
	public List<Tile> m_groundTiles = new List<Tile>();
	[HideInInspector]
	public List<LinearTileList> m_linearTilesets = new List<LinearTileList>();

    [HideInInspector]
	public Texture2D m_combined;

	[HideInInspector]
	public Rect[] m_rects;

	private List<Tile> m_allTiles;
	public List<Tile> AllTiles
	{
		get
		{
			// The cache is rebuilt only when it is null or shorter than the ground list. Tiles
			// added only to a linear list therefore appear in AllTiles after Invalidate is called.
			if (m_allTiles == null || m_allTiles.Count < m_groundTiles.Count)
			{
				m_allTiles = new List<Tile>();
				m_allTiles.AddRange(m_groundTiles);
				foreach (LinearTileList ltl in m_linearTilesets)
				{
					m_allTiles.AddRange(ltl.tiles.Select(x=>x));
				}

			}
			return m_allTiles;
		}
	}
	public void Invalidate()
	{
		m_allTiles = null;

		m_combined = null;
		m_rects = null;
	}
	
	public Texture2D GetAtlasTexture()
	{
		return m_combined;
	}

	public Rect[] GetAtlasUVs()
	{
		return m_rects;
	}

	/// <summary>
	/// Corners c1..c4 and edges e1..e4 line up with indexes 0..3 of each tile's corners and edges
	/// arrays. oldTile is not read.
	/// </summary>
	public int TileMatching(int c1,int c2, int c3,int c4, int e1,int e2,int e3,int e4, int oldTile)
	{
		int best = -1;
		for(int i = 0; i <AllTiles.Count; i++)
		{
			Tile t = AllTiles[i];
			

			// A tile with zero or negative probability can never be chosen.
			if(t.probability <= 0)continue;

			// Corners match if either side is 0 or both are equal. For example, c1=2 matches a
			// tile whose corners[0] is 0 or 2, and c1=0 matches any tile.
			if(c1 == 0 || t.corners[0] == 0 || c1 == t.corners[0])
				if(c2 == 0 || t.corners[1] == 0 || c2 == t.corners[1])
					if(c3 == 0 || t.corners[2] == 0 || c3 == t.corners[2])
						if(c4 == 0 || t.corners[3] == 0 || c4 == t.corners[3])
			{
				//its a match
				if(e1 == t.edges[0] && e2 == t.edges[1] && e3 == t.edges[2] && e4 == t.edges[3])
				{

					// The first match is always kept. Each later match replaces it when its
					// probability beats a fresh Random.value in [0,1], so a later tile with
					// probability 0.5 takes over about half the time.
					if(best == -1 || t.probability > UnityEngine.Random.value)
					best = i;
				}
			}
		}
		
		// With no match, a warning is logged and index 0 is returned, so AllTiles must be
		// non-empty for the result to index it.
		if (best == -1)
		{
			best = 0;
			Warning.Log("Missing tile of type: "+c1+" "+c2+" "+c3+" "+c4+" : "+e1+" "+e2+" "+e3+" "+e4);
		}
		
		return best;
	}

	public void Generate()
	{
		// Generation is refused while the game is playing.
		if( Application.isPlaying )
		{
			Warning.Log("Trying to generate atlas at runtime");
			return;
		}
    }

	[Serializable]
	public class Tile
	{
		Texture2D tex;
		/// <summary>
		/// Reads call Load when no texture is held yet; assignments call Save.
		/// </summary>
		public Texture2D texture
		{
			get
			{
				if(tex == null)
					Load();
				return tex;
			}
			set{ tex = value; Save();}
		}
		public string path;
		public int[] corners = new int[4];
		public int[] edges = new int[4];
		public float probability = 1;

		public void Save()
		{
		}

		public void Load()
		{
		}
	}

	[Serializable]
	public class LinearTileList
	{
		public List<Tile> tiles = new List<Tile>();
	}
}
