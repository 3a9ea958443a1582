/*
 * Gives an item a rectangular footprint on the placement grid and draws it as a mesh with one
 * colored quad per tile, plus an optional attack range circle. Mirroring swaps width and length,
 * and the setter rebuilds a visible footprint so the mesh follows. GridSpace reports free tiles
 * through SetSpaceFree, which marks the colors dirty until RegenColors rewrites them, while
 * Generate builds the mesh from scratch. The item leaves the grid on disable and on death, and
 * UpdateSerializedVersion saves its grid position.
 */
using UnityEngine;

public class Placeable : ItemInstanceComponent {

	/// <summary>
	/// Object reference to the NavMeshAgent of this unit.
	/// </summary>
    public NavMeshAgent navAgent;
	public LineRenderer rangeIndicator;
	
	public GridIndex gridIndex = new GridIndex(-1,-1);
	
	public Color m_highlightColor;
	public Color m_unhighlightColor;
	public Color m_blockedColor;
	public Color m_rangeColor;
	public Color m_rangeHighlightColor;
	
	/// <summary>
	/// A square grid whose side is max(width, length), so it fits either orientation. It is indexed
	/// [r, c] like the mesh tiles, and true marks a tile as free.
	/// </summary>
	private bool[,] freeGrid;
	
	private bool gridDirty = true;
	private bool _mirrored = false;
	private bool isHighlighted = false;
	
	private MeshFilter meshFilter;
	private Mesh m_mesh;
	private MapDisplayable mapDisplay;
	
	private Color overrideColor;
	private bool isOverridden;
	
	private int [] tris;
	
	/// <summary>
	/// Mirroring swaps the axes: a 2 by 3 footprint reads as width 3 and length 2.
	/// </summary>
	public int gridWidth { get { return mirrored ? me.Properties.Placeable.gridLength : me.Properties.Placeable.gridWidth; } }
	public int gridLength { get { return mirrored ? me.Properties.Placeable.gridWidth : me.Properties.Placeable.gridLength; } }
	public bool isDecoration { get { return me.Properties.Placeable.isDecoration; } }
	
	public bool mirrored
	{
		get { return _mirrored; }
		set
		{
			// Items that cannot be mirrored are forced to unmirrored and skip the effects update
			// below.
			if(!me.Properties.Placeable.mirrorable)
			{
				_mirrored = false;
				return;
			}

			if(value != _mirrored)
			{
				if (renderer != null)
				{
					// Hiding and then reshowing rebuilds the mesh at the swapped size while
					// keeping the footprint's current visibility.
					bool showFootprint = renderer.enabled;
					ShowFootprint(false);
					_mirrored = value;
					ShowFootprint(showFootprint);

					if (mapDisplay != null)
							mapDisplay.Mirror(_mirrored);
				}
				else
				{
					_mirrored = value;
					if (mapDisplay != null)
						mapDisplay.Mirror(_mirrored);
				}
			}
			
			// Effects receive the requested value even when it equals the current one.
			if (me.effects != null)
				me.effects.Mirrored = value;
		}
	}
	
	protected override void Bootstrap(SerializedItemInstance serializedItem)
	{
		me.OnDeath += OnDeath;
		meshFilter = gameObject.GetComponent<MeshFilter>();
		mapDisplay = gameObject.GetComponent<MapDisplayable>();
		navAgent = gameObject.GetComponentInChildren<NavMeshAgent>();
	}
	
	protected override void FactoryReset(SerializedItemInstance serializedItem)
	{
		int gridWidthHeightMax = Mathf.Max(gridWidth, gridLength);
		freeGrid = new bool[gridWidthHeightMax, gridWidthHeightMax];
		
		// Placement happens only when serialized data is given, and a failed placement destroys
		// the whole game object.
		if(serializedItem != null)
		{
			if(!GridSpace.Instance.PlaceOnGrid(this, serializedItem.gridIndex, serializedItem.mirrored, true))
			{
				Warning.Log("Failed to place building "+ name + " on the grid: " + serializedItem.gridIndex);
				Destroy(gameObject);
			}
		}
	}

	public override void UpdateSerializedVersion (SerializedItemInstance serializedItem)
	{
		// This is true when the saved item's type ID differs from the base expansion's item ID.
		bool doingTutorial = Model.hardcodedGUIDs.getBaseExpansionProperty().itemId != serializedItem.itemTypeIDString; //hack to stop setting tutorial outpost pos/transform
		
		if(GridSpace.Instance.GridObjects.Contains(this))
		{
			//object might be placed somewhere else, with different placeable, (for example, if this was a base that got destroyed and replaced.  The temporary base would still be connected
			//to this grid index because it's this temporary base being saved.  In that case don't save this grid position because the new building is at that location.)
			if(doingTutorial || GridSpace.Instance.GetGridObject(gridIndex) == this)
			{
				bool isTempBase = me.IsTemporaryItem;
				// Temporary items never write their grid position or mirroring back.
				if (!isTempBase)
				{
					serializedItem.mirrored = mirrored;
					serializedItem.gridIndex = gridIndex;
				}
			}
		}
	}

	public void Highlight(bool enable)
	{
		isHighlighted = enable;
		// Only marks the colors as stale; the change appears at the next RegenColors.
		gridDirty = true;
	}
	
	public void Refresh()
	{
		if (navAgent != null)
		{
			// The nav agent radius is 60 percent of the obstacle radius; for example, 2 gives 1.2.
			navAgent.radius = me.Properties.Placeable.obstacleRadius * 0.6f;
			navAgent.transform.localPosition = me.Properties.Placeable.obstacleOffset;
		}

		if (renderer != null)
		{
			bool footprintEnabled = renderer.enabled;
			ShowFootprint(false);
			Generate();
			ShowFootprint(footprintEnabled);
		}

		if (mapDisplay != null)
			mapDisplay.Mirror(_mirrored, false);

		if (me.effects != null)
			me.effects.Mirrored = mirrored;
	}

	public void ShowFootprint(bool show)
	{
		if (renderer == null)
			return;

		if (show)
		{
			Generate();
		}
		else if (m_mesh != null)
		{
			// The mesh is destroyed rather than only hidden, so showing it again always rebuilds
			// it from the current size and range.
			Destroy(m_mesh);
			m_mesh = null;
			meshFilter.sharedMesh = null;
		}

		renderer.enabled = show;
		
		//hack so that tutorial camp doesn't show radius
		if(me.Properties.Attacker.IsAttacker && rangeIndicator != null && me.Properties.Attacker.AttackRange > 3f)
			rangeIndicator.enabled = show;
	}

	public void SetFootprintColor(Color color)
	{
		overrideColor = color;
		// The override color applies to every tile until SetSpaceFree clears it.
		isOverridden = true;
		gridDirty = true;
		RegenColors();
	}
	
	//returns true if the placeable is occupying a space at that particular GridIndex
	public bool OccupiesGridIndex(GridIndex otherIndex)
	{
		// Uses half-open ranges: a footprint at column 4, row 6 with width 2 and length 3 covers
		// columns 4 to 5 and rows 6 to 8.
		return otherIndex.col >= gridIndex.col && otherIndex.col < gridIndex.col + gridWidth && otherIndex.row >= gridIndex.row && otherIndex.row < gridIndex.row + gridLength;
	}
	
	public void SetSpaceFree(int x, int y, bool free)
	{
		isOverridden = false;
		
		// The dirty flag is set only on a real change, so repeated reports of the same state
		// trigger no recolor.
		if (freeGrid[x, y] != free)
		{
			freeGrid[x, y] = free;
			gridDirty = true;
		}
	}
	
	private void OnDisable()
	{
		if (GridSpace.Instance != null)
		{
			GridSpace.Instance.RemoveFromGrid(this);
		}
	}
	
	public void RegenColors()
	{
		// Without a mesh there is nothing to color, and gridDirty stays set for a later call.
		if (!gridDirty || m_mesh == null) return;
		
		// Walks the tiles in the same r, c order as Generate, four vertices per tile, so each
		// color lands on its own tile's quad.
		Color[] colors = new Color[gridWidth * gridLength * 4];
		
		int colorIndex = 0;
		for (int r = 0; r < gridWidth; ++r)
		{
			for (int c = 0; c < gridLength; ++c)
			{
				if (isOverridden)
				{
					colors[colorIndex] = overrideColor;
					colors[colorIndex + 1] = overrideColor;
					colors[colorIndex + 2] = overrideColor;
					colors[colorIndex + 3] = overrideColor;
				}
				else
				{
					// Free tiles use the highlight color. Blocked tiles use the blocked color
					// while highlighted and the unhighlight color otherwise.
					colors[colorIndex] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
					colors[colorIndex + 1] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
					colors[colorIndex + 2] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
					colors[colorIndex + 3] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
				}
				colorIndex += 4;
			}
		}
		
		if(m_mesh != null)
		{
			m_mesh.colors = colors;
			m_mesh.SetTriangles(tris, 0);
			meshFilter.sharedMesh = m_mesh;
		}
		
		Color rangeColor = isHighlighted ? m_rangeHighlightColor : m_rangeColor;
		if (rangeIndicator != null)
		{
			rangeIndicator.SetColors(rangeColor, rangeColor);
		}
		
		gridDirty = false;
	}
	
	private void Generate()
	{
		int gridMax = Mathf.Max(gridWidth, gridLength);
		// The grid is recreated with every entry false, so each tile shows as blocked until
		// SetSpaceFree reports which ones are free.
		freeGrid = new bool[gridMax, gridMax];
		
		if (me.Properties.Attacker.IsAttacker && rangeIndicator != null)
		{
			rangeIndicator.transform.localPosition = me.Properties.MapDisplayable.display.offset;
			Util.CreateCircle(rangeIndicator, me.EquippedProperties.AttackRange, 0.2f, m_rangeColor);
		}

		renderer.sharedMaterial = me.Properties.Placeable.placementOverlay;
		if (m_mesh != null)
			Destroy(m_mesh);
		m_mesh = new Mesh();
		m_mesh.hideFlags = HideFlags.DontSave;
		
		Vector3[] vertices = new Vector3[gridWidth * gridLength * 4];
		Vector2[] uv = new Vector2[gridWidth * gridLength * 4];
		Color[] colors = new Color[gridWidth * gridLength * 4];
		
		tris = new int[gridWidth * gridLength * 3 * 2];
		
		int vertIndex = 0;
		int triIndex = 0;
		
		float tileSize = GridSpace.Instance.TileSize;
		
		for (int r = 0; r < gridWidth; ++r)
		{
			for (int c = 0; c < gridLength; ++c)
			{
				vertices[vertIndex] = new Vector3(r, 0, c) * tileSize;
				vertices[vertIndex + 1] = new Vector3(r + 1, 0, c) * tileSize;
				vertices[vertIndex + 2] = new Vector3(r, 0, c + 1) * tileSize;
				vertices[vertIndex + 3] = new Vector3(r + 1, 0, c + 1) * tileSize;
				
				const float uvStep = 1.0f/3.0f;
				// Picks one third of the overlay texture on each axis: the first tile gets 0, the
				// last tile gets 2/3, and middle tiles get 1/3, so edges and corners use their own
				// texture region. Width 3 gives u values of 0, 1/3 and 2/3, and width 1 gives 0.
				float u = r == 0 ? 0 : r == gridWidth - 1 ? uvStep*2 : uvStep;
				float v = c == 0 ? 0 : c == gridLength - 1 ? uvStep*2 : uvStep;
				
				uv[vertIndex] = new Vector2(u, v);
				uv[vertIndex + 1] = new Vector2(u + uvStep, v);
				uv[vertIndex + 2] = new Vector2(u, v+ uvStep);
				uv[vertIndex + 3] = new Vector2(u + uvStep, v+ uvStep);
				
				colors[vertIndex] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
				colors[vertIndex + 1] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
				colors[vertIndex + 2] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
				colors[vertIndex + 3] = freeGrid[r, c] ? m_highlightColor : (isHighlighted ? m_blockedColor : m_unhighlightColor);
				
				// Each quad is made of two triangles, using vertices 0, 2, 1 and 1, 2, 3. The tris
				// array is kept so RegenColors can reapply it.
				tris[triIndex++] = vertIndex;
				tris[triIndex++] = vertIndex + 2;
				tris[triIndex++] = vertIndex + 1;
				tris[triIndex++] = vertIndex + 1;
				tris[triIndex++] = vertIndex + 2;
				tris[triIndex++] = vertIndex + 3;
				
				vertIndex += 4;
			}
		}
		
		m_mesh.vertices = vertices;
		m_mesh.uv = uv;
		m_mesh.colors = colors;
		
		m_mesh.SetTriangles(tris, 0);
		m_mesh.RecalculateBounds();
		
		meshFilter.sharedMesh = m_mesh;
	}
	
	private void OnDeath(ItemInstance itemInstance)
	{
		// A dead item frees its tiles and loses its nav agent.
		GridSpace.Instance.RemoveFromGrid(this);

		if(navAgent != null)
		{
			Destroy(navAgent);
		}
		
	}
}

[System.Serializable]
public class PlaceableStaticProperties 
{
	/// <summary>
	/// Footprint size in tiles in the unmirrored orientation; Placeable swaps the two values when
	/// mirrored.
	/// </summary>
	public int gridWidth;
	public int gridLength;
	public bool isDecoration = false;
	public bool permadeath = false;
	public bool mirrorable = true;
	public bool canPlaceOnLand = true;
	public bool canPlaceOnRoads = false;
	public float obstacleRadius;
	public Vector3 obstacleOffset = Vector3.zero;

	public Material placementOverlay = null;
}
