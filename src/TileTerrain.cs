/*
 * Builds and queries a diamond-shaped tile terrain. Generate seeds Unity's random generator from
 * the parameters, grows layer indices over a grid of corner values, and carves a road network into
 * edge slots starting from the central tile. It then emits one four-vertex quad per tile, whose
 * atlas tile is chosen from its four corners and four edges. The corner, edge and atlas-index
 * arrays are shared state that RegenUVs, RegenColors, TileAt, LayerAt and IsRoadAt read
 * afterwards, so they exist only after Generate has run. Generate, RegenUVs and RegenColors skip
 * tiles outside the diamond in the same order, which keeps vertex, UV and color indices aligned.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using System;

/// <summary>
/// A simple, tile-based, 2 height level terrain for ElroZo
/// Single, mini-mesh operated by vertex colors
/// Single terrain instance responsible for terrain distance calculations
/// and global-level terrain queries
/// </summary>

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public partial class TileTerrain : MonoBehaviour {

    /// <summary>
    /// Node of the road tree. inward is the parent toward the centre and outward holds the
    /// children. Nodes are made only at the centre, at turns, at splits and at road ends, so each
    /// parent-child pair is one straight segment.
    /// </summary>
    public class Road {
    	//using List for indexing and behaviors
		public Vector3 position;
		public Road inward;
		public List<Road> outward = new List<Road>();
		public Road(Vector3 p) {
			position = p;
		}
		/// <summary>
		/// A null r is passed straight back, so callers can use the result to tell whether a
		/// sub-branch was built and retry while it is null.
		/// </summary>
		public Road AddBranch(Road r) {
			if (r == null)
				return r;
			outward.Add(r);
			r.inward = this;
			return r;
		}
    }

	#region Serialized Fields
    public TerrainAtlas m_atlas;
    public bool m_alwaysRandomize = false;
    public GenerationParameters m_generation;
	#endregion //Serialized Fields

	#region Runtime Members
	/// <summary>
	/// Layer index per grid vertex, with (size+1)^2 entries addressed as x + y*(size+1).
	/// </summary>
	[NonSerialized] public int[] m_corners;
	/// <summary>
	/// Road layer index per edge slot, or -1 where no road runs. It is addressed only through
	/// EdgeForDirection.
	/// </summary>
	[NonSerialized] public int[] m_edges;
	/// <summary>
	/// Chosen atlas tile per tile, with size*size entries addressed as x + y*size. The stored value
	/// is passed back into TileMatching on each rebuild.
	/// </summary>
	[NonSerialized] public int[] m_atlasIndices;
	[HideInInspector] public int m_brushIndex = 0;
	/// <summary>
	/// While set, Generate rebuilds the corner and edge layout instead of only the mesh. Generate
	/// clears it when it finishes.
	/// </summary>
	private bool m_invalidated = false;
	//procedural terrain generation space is concerned with networks of roads
	Road m_roadCenter;
	List<Road> m_roadEnds = new List<Road>();
	private int[] tris;
	/// <summary>
	/// Set by Grow(int,int,Layer) and read by every level of the recursive Grow(int,int,float).
	/// </summary>
	private GenerationParameters.Layer growLayer;
	private Rect branchBounds;
	/// <summary>
	/// Set by Branch(int,int,LineLayer) and read by every level of the recursive Branch, both to
	/// mark edges and to detect existing road.
	/// </summary>
	private GenerationParameters.LineLayer branchLayer;
	#endregion //Runtime Members
	
    #region Real Time Data
    private static TileTerrain instance = null;
    public static TileTerrain Instance {
		get {
			return instance;
		}
	}
	#endregion

	#region Getters and Setters
	public Road RoadCenter { get { return m_roadCenter; } }
	public List<Road> RoadEnds { get { return m_roadEnds;} }
	/// <summary>
	/// One tile spans one local unit, so the x scale is the world width of a tile.
	/// </summary>
	public float RoadWidth { get { return transform.localScale.x; } }
	#endregion

    private Mesh m_mesh;
    private MeshFilter m_filter;
	[HideInInspector] public bool m_regenerate = true; //need to regen vertices and tris
	/// <summary>
	/// Passing the current parameter object without force does nothing. Invalidate runs first so
	/// Generate rebuilds the layout rather than reusing it.
	/// </summary>
	public void LoadTerrain(GenerationParameters terrainParameters, bool force = false) {
		if (m_generation != terrainParameters || force) {
			m_generation = terrainParameters;
			Invalidate();
			Generate();
		}
	}

    void Awake() {
        // Asserts that only one terrain exists before registering it as Instance.
        D.assert(instance == null);
        instance = this;
        m_filter = gameObject.GetComponent<MeshFilter> ();

        // The renderer stays off until Generate finishes and enables it.
        renderer.hideFlags = HideFlags.HideInInspector;
        collider.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        m_filter.hideFlags = HideFlags.HideInInspector;

        gameObject.layer = LayerMask.NameToLayer("Terrain");

        renderer.enabled = false;
    }

    void OnDestroy() {
    }
    
    //Tile space padding between each tile
    public float m_pixelPadding = 1f;

    public void ShowBuildArea(bool show = true) {
        // Only recolors when the flag actually changes.
        if (show == m_showBuildArea) {
            return;
        }
        m_showBuildArea = show;
        RegenColors();
    }

    /// <summary>
    /// Each tile's tint shows build placeability, and each vertex's alpha fades with its Manhattan
    /// distance from the centre. Without a GridSpace instance, the colors Generate wrote are left
    /// unchanged.
    /// </summary>
    public void RegenColors() {
        if (GridSpace.Instance == null) {
            return;
        }

        Color32[] colors = new Color32[m_generation.size*m_generation.size*4];
        int cIndex = 0;

        for (int i = 0; i < m_generation.size; i++) {
            for (int j = 0; j < m_generation.size; j++) {
                if (!ManhattanBounds(i, j))
                    continue;
                
                float x = i - m_generation.size/2f;
                float z = j - m_generation.size/2f;
                // The test point is the tile's lower corner scaled by the transform's x and z
                // scale. The transform's position and rotation are not applied.
                bool placeLane = GridSpace.Instance.IsInPlaceableArea(new Vector3(x*transform.localScale.x, 0, z*transform.localScale.z));
                bool tempLane = GridSpace.Instance.IsInTempPlaceableArea(new Vector3(x*transform.localScale.x, 0, z*transform.localScale.z));

                Color32 c;
                // Alpha is 0.2*(size/2 - distance), clamped to 0..1. With size 58, a corner at
                // distance 24 or less is opaque, one at 27 gets 0.4 (102), and one on the rim at
                // 29 is transparent.
                float a00 = 255f * Mathf.Clamp01(0.2f * (m_generation.size/2 - ManhattanDistance(i, j)));
                float a10 = 255f * Mathf.Clamp01(0.2f * (m_generation.size/2 - ManhattanDistance(i+1, j)));
                float a01 = 255f * Mathf.Clamp01(0.2f * (m_generation.size/2 - ManhattanDistance(i, j+1)));
                float a11 = 255f * Mathf.Clamp01(0.2f * (m_generation.size/2 - ManhattanDistance(i+1, j+1)));
                // Tiles outside the placeable area are grey while the build area is shown.
                // Otherwise tiles are white, or blue where the temporary placeable area also
                // covers them.
                if (placeLane || !m_showBuildArea) {
                	if (tempLane) {
	                    c = Color.blue;
                	} else {
	                    c = Color.white;
                	}
                } else {
                    c = Color.grey;
                }
                // Vertex order 00, 10, 01, 11 matches the order in which Generate writes each
                // quad.
                c.a = (byte)a00;
                colors[cIndex] = c; //tilevertex00
                c.a = (byte)a10;
                colors[cIndex+1] = c; //tilevertex10
                c.a = (byte)a01;
                colors[cIndex+2] = c; //tilevertex01
                c.a = (byte)a11;
                colors[cIndex+3] = c; //tilevertex11
                cIndex+=4;
            }
        }
        
		m_mesh.colors32 = colors;
		m_filter.sharedMesh = m_mesh;
    }

    /// <summary>
    /// Reruns the atlas tile choice and rewrites only the UVs, reusing the existing layout and
    /// vertex order.
    /// </summary>
    public void RegenUVs() {
        //Set Texture
        if (m_atlas == null || m_atlas.GetAtlasTexture() == null)
            return;
        
        gameObject.renderer.sharedMaterial.mainTexture = m_atlas.GetAtlasTexture();
        Rect[] uvs = m_atlas.GetAtlasUVs();
        // Converts the pixel padding into UV units. For example, 1 pixel on a 1024-wide atlas is
        // about 0.00098.
        float tileUvOffset = m_pixelPadding/(float)gameObject.renderer.sharedMaterial.mainTexture.width;

        Vector2[] texUV = new Vector2[m_generation.size*m_generation.size*4];

        int uvIndex = 0;
        for (int i = 0; i < m_generation.size; i++) {
            for (int j = 0; j < m_generation.size; j++) {
                // currIndex addresses the full size*size grid, while uvIndex advances only for
                // tiles inside the diamond.
                int currIndex = i + j*m_generation.size;
                if (!ManhattanBounds(i, j))
                    continue;
                
                int c0 = m_corners[                   (i  ) + (j  )*(m_generation.size+1)];
                int c1 = m_corners[                   (i+1) + (j  )*(m_generation.size+1)];
                int c2 = m_corners[                   (i+1) + (j+1)*(m_generation.size+1)];
                int c3 = m_corners[                   (i  ) + (j+1)*(m_generation.size+1)];
                // EdgeForDirection makes D and R read the slots of vertices (i+1,j) and (i,j+1),
                // so adjacent tiles see the same value for their shared edge.
                int e0 = m_edges[EdgeForDirection(i, j, Dir.U)];
                int e1 = m_edges[EdgeForDirection(i, j, Dir.R)];
                int e2 = m_edges[EdgeForDirection(i, j, Dir.D)];
                int e3 = m_edges[EdgeForDirection(i, j, Dir.L)];

                // TileMatching receives the corners and edges in this permuted order plus the
                // tile's previous atlas index, and its result is stored back.
                m_atlasIndices[currIndex] = m_atlas.TileMatching(c3, c2, c0, c1, e3, e2, e0, e1, m_atlasIndices[currIndex]);
                int tile = m_atlasIndices[currIndex];
                
                Rect offset = uvs[tile];
                
                // Each UV is inset from the atlas rect by tileUvOffset on the low side and by
                // twice that on the high side. The rect's height sets the u span and its width
                // sets the v span.
                texUV[uvIndex]   = new Vector2(offset.x + tileUvOffset, offset.y + tileUvOffset);
                texUV[uvIndex+1] = new Vector2(offset.x + offset.height-tileUvOffset*2, offset.y + tileUvOffset);
                texUV[uvIndex+2] = new Vector2(offset.x + tileUvOffset, offset.y + offset.width-tileUvOffset*2);
                texUV[uvIndex+3] = new Vector2(offset.x + offset.height-tileUvOffset*2, offset.y + offset.width-tileUvOffset*2);
                
                uvIndex+=4;
            }
        }
        
        m_mesh.uv = texUV;
        m_filter.sharedMesh = m_mesh;
    }

    public void Invalidate() {
        m_invalidated = true;
    }

    public void Randomize() {
        D.Log("Randomizing Terrain");
        // The seed is the clock's low 16 bits, so it ranges from 0 to 65535.
        m_generation.randomSeed = ((int)DateTime.Now.Ticks) & 0x0000ffff;   // use low bits for the seed
        Invalidate();
        Generate();
    }
    
    /// <summary>
    /// Follows one random chain of children from the centre, picks a node on it, and samples a
    /// point on the segment to that node's parent.
    /// </summary>
    public Vector3 RandomPointOnRoad() {
        //first select a random end
        Vector3 position = RoadCenter.position;
        var route = new List<Road>();
  		var back = Util.RandomObject(RoadCenter.outward);
  		// The walk ends when Util.RandomObject returns null, leaving route holding every node
  		// visited.
  		while (back != null) {
  			route.Add(back);
  			back = Util.RandomObject(back.outward);
  		}
  		var end = Util.RandomObject(route);
  		int x, y;
  		// Resamples while the point's tile lies inside the stable area, so the returned point is
  		// outside it. The tile lookup mirrors TileAt.
  		do {
			position = Vector3.Lerp(end.position, end.inward.position, UnityEngine.Random.value);
			Vector3 t = transform.InverseTransformPoint(position);
		    x = Mathf.FloorToInt(t.x);
		    y = Mathf.FloorToInt(t.z);
		    // Offset to get back into array space
		    x += m_generation.size/2;
		    y += m_generation.size/2;
		} while (StableBounds(x,y));
        return position;
    }

    /// <summary>
    /// Clamping growthDecay to 0.95 writes into the layer object itself. With growthChance 1.5 and
    /// decay 0.7, the seed's neighbours pass at 1.5 and theirs at 1.05, so both rings always grow;
    /// the following rings pass at 0.735, then 0.51, and so on.
    /// </summary>
    void Grow(int x, int y, GenerationParameters.Layer layer) {
        growLayer = layer;
        if (growLayer.growthDecay > 0.95) {
            growLayer.growthDecay = 0.95f;
        }
        m_corners[x + y*(m_generation.size+1)] = growLayer.index;
        Grow(x-1, y, layer.growthChance);
        Grow(x+1, y, layer.growthChance);
        Grow(x, y-1, layer.growthChance);
        Grow(x, y+1, layer.growthChance);
    }

    void Grow(int x, int y, float p) {
        // The spread stops at vertices that fail the diamond test, at vertices already holding
        // this layer (which also prevents revisiting), or when the draw exceeds p.
        if (!ManhattanBounds(x,y))
            return;
        if (m_corners[x + y*(m_generation.size+1)] == growLayer.index ||
            UnityEngine.Random.value > p) {
            return ;
        }

        m_corners[x + y*(m_generation.size+1)] = growLayer.index;
        // Each step multiplies the chance by the decay, so patches thin out away from the seed.
        p *= growLayer.growthDecay;
        Grow(x-1, y, p);
        Grow(x+1, y, p);
        Grow(x, y-1, p);
        Grow(x, y+1, p);
    }
    
    int ReverseDir(int d) {
        switch (d) {
            case Dir.L: return Dir.R;
            case Dir.R: return Dir.L;
            case Dir.U: return Dir.D;
            case Dir.D: return Dir.U;
            default: return -1;
        }
    }
    
    /// <summary>
    /// Builds a centre node with three arms: either L and R plus one of U or D, or U and D plus one
    /// of L or R, each at even odds. Each arm's first edge is marked before the arm is built, and
    /// the arm is retried with fresh random draws until Branch returns a node.
    /// </summary>
    void Branch(int x, int y, GenerationParameters.LineLayer layer) {
        branchBounds.width += transform.localScale.x*6;
        branchBounds.height += transform.localScale.x*6;

        //sometimes branch one line
        //branch other large L-shape
        //branch X-shape

        branchLayer = layer;

        m_roadCenter = new Road(PositionAt(x, y));
		// Both the tree and the end list are replaced, so only the latest line layer's Road tree
		// is kept.
		m_roadEnds.Clear();

        if (UnityEngine.Random.value > 0.5f) {
            m_edges[EdgeForDirection(x, y, Dir.L)] = branchLayer.index;
            m_edges[EdgeForDirection(x, y, Dir.R)] = branchLayer.index;
            while (m_roadCenter.AddBranch(Branch(x, y, Dir.L, true)) == null){}
            while (m_roadCenter.AddBranch(Branch(x, y, Dir.R, true)) == null){}

            if (UnityEngine.Random.value < 0.5f) {
                m_edges[EdgeForDirection(x, y, Dir.D)] = branchLayer.index;   
                while (m_roadCenter.AddBranch(Branch(x, y, Dir.D, true)) == null){}
            } else {
                m_edges[EdgeForDirection(x, y, Dir.U)] = branchLayer.index;   
                while (m_roadCenter.AddBranch(Branch(x, y, Dir.U, true)) == null){}
            }
        } else {
            m_edges[EdgeForDirection(x, y, Dir.U)] = branchLayer.index;
            m_edges[EdgeForDirection(x, y, Dir.D)] = branchLayer.index;
            while (m_roadCenter.AddBranch(Branch(x, y, Dir.U, true)) == null){}
            while (m_roadCenter.AddBranch(Branch(x, y, Dir.D, true)) == null){}

            if (UnityEngine.Random.value < 0.5f) {
                m_edges[EdgeForDirection(x, y, Dir.L)] = branchLayer.index;   
                while (m_roadCenter.AddBranch(Branch(x, y, Dir.L, true)) == null){}
            } else {
                m_edges[EdgeForDirection(x, y, Dir.R)] = branchLayer.index;   
                while (m_roadCenter.AddBranch(Branch(x, y, Dir.R, true)) == null){}
            }
        }
    }
    
    /// <summary>
    /// Steps one tile in dir and returns the next node, or null when the road cannot continue.
    /// Inside the stable area the road only runs straight, while outside it each tile may turn or
    /// split. Edges are marked only after a deeper step succeeds, so a null result leaves no edges
    /// marked.
    /// </summary>
    Road Branch(int x, int y, int dir, bool inside) {
        // roadDir is the edge the road arrives through, which the collision check below ignores.
        int roadDir = ReverseDir(dir);

        // U and D move along x, and L and R move along y, matching EdgeForDirection.
        if (dir == Dir.L)
            y--;
        else if (dir == Dir.R)
            y++;
        else if (dir == Dir.U)
            x--;
        else if (dir == Dir.D)
            x++;

        // Leaving the diamond ends the road with a node recorded in m_roadEnds.
        if (!ManhattanBounds(x,y)) {
			Road r = new Road(PositionAt(x,y));
			m_roadEnds.Add(r);
			return r;
		}

        // Any edge of this layer other than the arrival edge rejects the step, so a road does not
        // run into an existing one.
        for (int d = 1; d <= 4; d++) {
            if (d != roadDir && m_edges[EdgeForDirection(x, y, d)] == branchLayer.index) {
                return null;
            }
        }
        
        // inside stays true only until the path leaves the stable area. After that, stepping back
        // into the stable area returns null.
        bool terminate = !StableBounds(x, y);
        if (!inside && !terminate) {
            return null;
        }

        int newDir = dir;

        Road r0 = null;
        Road r1 = null;
        //hit edge of map
        if (terminate) {
            //branch-off or continue path
            inside = false;
            // The road continues perpendicular to dir. If that fails it falls back to straight,
            // and the straight result replaces the turn node. With turnChance 0.02, about one
            // outer tile in fifty tries a turn.
            if (branchLayer.turnChance > UnityEngine.Random.value) {
                r0 = new Road(PositionAt(x, y));
				//create a turn
				if (dir == Dir.L || dir == Dir.R) {
					newDir = UnityEngine.Random.value < 0.5f ? Dir.D : Dir.U;
				} else {
					newDir = UnityEngine.Random.value < 0.5f ? Dir.L : Dir.R;
				}
				r1 = r0.AddBranch(Branch(x, y, newDir, inside));
				if (r1 != null) {
					m_edges[EdgeForDirection(x, y, newDir)] = branchLayer.index;
				} else {
					r0 = Branch(x, y, dir, inside);
					if (r0 != null) {
						m_edges[EdgeForDirection(x, y, dir)] = branchLayer.index;
					}
				}
				return r0;
            }
            // Reached only when no turn was tried. With one-third odds the road forks into both
            // perpendicular directions; otherwise it continues straight and adds one perpendicular
            // arm. The node is returned if at least one arm was built.
            if (branchLayer.branchChance > UnityEngine.Random.value) {
                r0 = new Road(PositionAt(x, y));
				int newDir2 = dir;
				Road r2 = null;
				if (0.3333f > UnityEngine.Random.value) {
					if (dir == Dir.L || dir == Dir.R) {
						newDir = Dir.D;
						newDir2 = Dir.U;
					} 
					else {
						newDir = Dir.L;
						newDir2 = Dir.R;
					}
				} else if (dir == Dir.L || dir == Dir.R){
					newDir2 = UnityEngine.Random.value < 0.5f ? Dir.D : Dir.U;
				} else {
					newDir2 = UnityEngine.Random.value < 0.5f ? Dir.L : Dir.R;
				}
                r1 = r0.AddBranch(Branch(x, y, newDir, inside));
                if (r1 != null) {
                    m_edges[EdgeForDirection(x, y, newDir)] = branchLayer.index;
                }
               	r2 = r0.AddBranch(Branch(x, y, newDir2, inside));
                if (r2 != null) {
                    m_edges[EdgeForDirection(x, y, newDir2)] = branchLayer.index;
                }
                if (r0.outward.Count > 0) {
                    return r0;
                }
                return null;
            }
        }

        // The edge of this tile toward dir is marked only when the rest of the road succeeds.
        r0 = Branch(x, y, dir, inside);
        if (r0 != null) {
            m_edges[EdgeForDirection(x, y, dir)] = branchLayer.index;
        }
        return r0;
    }

    /// <summary>
    /// With size 58, point (0,0) is 58 from the centre (29,29).
    /// </summary>
    float ManhattanDistance(float x, float y) {
        float dx = x-m_generation.size/2f;
        float dy = y-m_generation.size/2f;
        return Mathf.Abs(dx) + Mathf.Abs(dy);
    }

    /// <summary>
    /// Tests the tile's centre against radius size/2. With size 58, tile (29,29) is 1 away and
    /// inside, while tile (0,0) is 57 away and outside.
    /// </summary>
    bool ManhattanBounds(int x, int y) {
        return ManhattanDistance(x+0.5f, y+0.5f) <= m_generation.size/2;
    }
    /// <summary>
    /// Uses the same diamond test with radius stableArea. With 7, tile (35,29) is 7 away and
    /// inside, while tile (36,29) is 8 away and outside.
    /// </summary>
    bool StableBounds(int x, int y) {
        float dx = x-m_generation.size/2f;
        float dy = y-m_generation.size/2f;
        return Mathf.Abs(dx+0.5f) + Mathf.Abs(dy+0.5f) <= m_generation.stableArea;
    }

    //Given an x, y position on the vertex grid, this returns the 2-index of the edge that contains x, y,
    //in the direction of d (Dir.R, Dir.U, Dir.D, Dir.L)
    public int EdgeForDirection(int x, int y, int d) {
        // Each vertex owns two slots: the even slot 2x + 2y(size+1) for U and the next odd slot
        // for L. D reads the U slot of (x+1,y), and R reads the L slot of (x,y+1). Any other
        // direction gives slot 0.
        if (d == Dir.U) {
            return 2 * x   + 2 * (y*(m_generation.size + 1));
        } else if (d == Dir.R) {
            return 2 * x + 1 + 2 * ((y+1)*(m_generation.size + 1));
        } else if (d == Dir.D) {
            return 2 * x + 2 + 2 * (y*(m_generation.size + 1));
        } else if (d == Dir.L) {
            return 2 * x + 1 + 2 * (y*(m_generation.size + 1));
        }
        
        return 0;
    }
    
    bool m_showBuildArea = false;
    /// <summary>
    /// Rebuilds the layout only when needed, then always rebuilds the mesh, UVs, colors, triangles
    /// and collider size.
    /// </summary>
    public void Generate() {
        Stopwatch watch = new Stopwatch();
        if (m_atlas == null || m_atlas.GetAtlasTexture() == null || m_generation == null) {
            Error.Log("Could not generate terrain");
            return;
        }
        Spam.Log("Generating Terrain");
        watch.Start();
        float[] tempHeights = new float[(m_generation.size+1)*(m_generation.size+1)];
        // The layout is rebuilt when invalidated, when it has never been built, or when size no
        // longer matches the atlas index array.
        if (m_invalidated || m_corners == null || m_corners.Length == 0 || m_generation.size * m_generation.size != m_atlasIndices.Length) {
            //seed random
            UnityEngine.Random.seed = m_generation.randomSeed;

            D.assert(m_generation.version == 1);
            // Rounds size up to even, for example 57 to 58, so size/2 is exact. This changes the
            // parameter object itself.
            m_generation.size += m_generation.size % 2;
            tempHeights = new float[(m_generation.size+1)*(m_generation.size+1)];
            
            m_corners = new int[(m_generation.size+1)*(m_generation.size+1)];
            // Two slots per vertex plus 2(size+1) extra slots, which R reaches at y = size. Only U
            // and L slots inside the grid are set to -1 below.
            m_edges = new int[2*(m_generation.size+1)*(m_generation.size+1)+2*(m_generation.size+1)];
            for (int i = 0; i < m_generation.size+1; i++) {
                for (int j = 0; j < m_generation.size+1; j++) {
                    m_corners[i + j*(m_generation.size+1)] = m_generation.baseLayer;
                    m_edges[EdgeForDirection(i, j, Dir.L)] = -1;
                    m_edges[EdgeForDirection(i, j, Dir.U)] = -1;
                }
            }

            //do the growing
            foreach (GenerationParameters.Layer l in m_generation.layers) {
                // Layers run in array order, so a later layer overwrites earlier ones where
                // patches overlap.
                for (int x = 0; x < m_generation.size+1; x++) {
                    for (int y = 0; y < m_generation.size+1; y++) {
                        if (!ManhattanBounds(x, y))
                            continue;
                        if (UnityEngine.Random.value < l.seedChance) {
                            Grow(x, y, l);
                        }
                    }
                }
            }

            foreach (GenerationParameters.LineLayer l in m_generation.lineLayers) {
                //start at middle of map
                Branch(m_generation.size/2, m_generation.size/2, l);
            }
   
            m_regenerate = true;
            // Fresh indices start at 0, which TileMatching then receives as the previous index.
            m_atlasIndices = new int[m_generation.size*m_generation.size];
        }

        m_mesh = new Mesh();
		// DontSave keeps the generated mesh out of saved scenes.
		m_mesh.hideFlags = HideFlags.DontSave;
        gameObject.renderer.sharedMaterial.mainTexture = m_atlas.GetAtlasTexture();
        Rect[] uvs = m_atlas.GetAtlasUVs();
        float tileUvOffset = m_pixelPadding/(float)gameObject.renderer.sharedMaterial.mainTexture.width;

        Vector3[] v = new Vector3[m_generation.size*m_generation.size*4];
        Vector2[] texUV = new Vector2[m_generation.size*m_generation.size*4];
        Color32[] colors = new Color32[m_generation.size*m_generation.size*4];
        tris = new int[m_generation.size*m_generation.size*3*2];

        int vIndex = 0;
        int triangleIndex = 0;
        Color32 c = Color.white;

        for (int i = 0; i < m_generation.size+1; i++) {
            for (int j = 0; j < m_generation.size+1; j++) {
                // Gives each vertex a height within ±bumpScale/2, for example ±0.25 for 0.5. When
                // the layout is rebuilt these draws follow the seed too.
                tempHeights[i+j*(m_generation.size+1)] = ( UnityEngine.Random.value - 0.5f) * m_generation.bumpScale;
            }
        }

        for (int i = 0; i < m_generation.size; i++) {
            for (int j = 0; j < m_generation.size; j++) {
                int currIndex = i + j*m_generation.size;
                if (!ManhattanBounds(i, j)) {
                    continue;
                }
                // Each tile has its own four vertices so it can carry its own UVs. Their heights
                // come from the shared corner grid, so neighbouring quads meet.
                float h0 = tempHeights[       (i  ) + (j  )*(m_generation.size+1)];
                float h1 = tempHeights[       (i+1) + (j  )*(m_generation.size+1)];
                float h2 = tempHeights[       (i+1) + (j+1)*(m_generation.size+1)];
                float h3 = tempHeights[       (i  ) + (j+1)*(m_generation.size+1)];

                int c0 = m_corners[                   (i  ) + (j  )*(m_generation.size+1)];
                int c1 = m_corners[                   (i+1) + (j  )*(m_generation.size+1)];
                int c2 = m_corners[                   (i+1) + (j+1)*(m_generation.size+1)];
                int c3 = m_corners[                   (i  ) + (j+1)*(m_generation.size+1)];
                int e0 = m_edges[EdgeForDirection(i, j, Dir.U)];
                int e1 = m_edges[EdgeForDirection(i, j, Dir.R)];
                int e2 = m_edges[EdgeForDirection(i, j, Dir.D)];
                int e3 = m_edges[EdgeForDirection(i, j, Dir.L)];

                m_atlasIndices[currIndex] = m_atlas.TileMatching(c3, c2, c0, c1, e3, e2, e0, e1, m_atlasIndices[currIndex]);
                int tile = m_atlasIndices[currIndex];
                
                Rect offset = uvs[tile];

                //add vertices
                float x = i - ((float)m_generation.size)/2f;
                float y = j - ((float)m_generation.size)/2f;
                // The grid centre sits at the local origin.
                v[vIndex]       = new Vector3(x        , h0, y        );
                v[vIndex+1]     = new Vector3(x + 1    , h1, y        );
                v[vIndex+2]     = new Vector3(x        , h3, y + 1    );
                v[vIndex+3]     = new Vector3(x + 1    , h2, y + 1    );
                              
                texUV[vIndex]   = new Vector2(offset.x + tileUvOffset, offset.y + tileUvOffset);
                texUV[vIndex+1] = new Vector2(offset.x + offset.height-tileUvOffset*2, offset.y + tileUvOffset);
                texUV[vIndex+2] = new Vector2(offset.x + tileUvOffset, offset.y + offset.width-tileUvOffset*2);
                texUV[vIndex+3] = new Vector2(offset.x + offset.height-tileUvOffset*2, offset.y + offset.width-tileUvOffset*2);
                
                colors[vIndex]   = c;
                colors[vIndex+1] = c;
                colors[vIndex+2] = c;
                colors[vIndex+3] = c;
                
                ////add 2 triangles for square
                if ((x > 0 && y < 0) || (x < 0 && y > 0)) {
                    // Tiles where x and y have opposite signs are split along the 0–3 diagonal,
                    // and others along 1–2. Away from the axes, this diagonal runs parallel to the
                    // diamond's border in that quadrant.
                    tris[triangleIndex++] = vIndex;
                    tris[triangleIndex++] = vIndex + 2;
                    tris[triangleIndex++] = vIndex + 3;
                    tris[triangleIndex++] = vIndex + 1;
                    tris[triangleIndex++] = vIndex;
                    tris[triangleIndex++] = vIndex + 3;
                } else {
                    tris[triangleIndex++] = vIndex;
                    tris[triangleIndex++] = vIndex + 2;
                    tris[triangleIndex++] = vIndex + 1;
                    tris[triangleIndex++] = vIndex + 1;
                    tris[triangleIndex++] = vIndex + 2;
                    tris[triangleIndex++] = vIndex + 3;
                }

                vIndex+=4;
            }
        }
     
        m_regenerate = false;

        //build mesh
        m_mesh.vertices = v;
        m_mesh.uv = texUV;
        m_mesh.colors32 = colors;
        m_mesh.SetTriangles(tris, 0);
        // When a GridSpace exists, RegenColors replaces the plain white with placeability tints
        // and edge fading.
        RegenColors();
        m_mesh.RecalculateBounds();
        m_mesh.Optimize();
        // The collider takes the mesh's bounds size, and its centre is left unchanged.
        BoxCollider b = collider as BoxCollider;
        b.size = m_mesh.bounds.size;
        m_filter.sharedMesh = m_mesh;
        m_invalidated = false;
        //BUG HACK for terrain renderer sometimes not loading
        renderer.enabled = true;
        watch.Stop();
        Perf.Log("Generated terrain in time: " + watch.Elapsed);
        // Reseeds from the clock so later Random draws do not continue the seeded sequence.
        UnityEngine.Random.seed = ((int)DateTime.Now.Ticks) & 0x0000ffff;   // use low bits for the seed
    }

    /// <summary>
    /// Calls RegenUVs whenever the material has lost its main texture.
    /// </summary>
    void Update() {
        if (m_atlas == null || m_atlas.GetAtlasTexture() == null)
            return;
        
        //HACK: Fix lost material / mesh.
        if (gameObject.renderer.sharedMaterial.mainTexture == null) {
            D.Log("Atlas lost, regenerating UVs");
            RegenUVs();
        }
    }

    //x is columns left to right, y is rows from bottom to top
    public Vector3 PositionAt(int x, int y) {
        //add back padding so we can output without out of terrain bounds data
        x -= m_generation.size/2;
        y -= m_generation.size/2;
        // With size 58, tile (29,29) maps to local (0.5, 0, 0.5) before the transform.
        Vector3 p = new Vector3(x+0.5f, 0f, y+0.5f);
        return transform.TransformPoint(p);
    }

    /// <summary>
    /// Floors local x and z and shifts by size/2. For example, local (-0.3, 0, 2.7) with size 58
    /// gives tile (28,31). Returns null outside the diamond.
    /// </summary>
    public TerrainAtlas.Tile TileAt(Vector3 worldPos) {
        Vector3 p = transform.InverseTransformPoint(worldPos);
        int x = Mathf.FloorToInt(p.x);
        int y = Mathf.FloorToInt(p.z);
        x += m_generation.size/2;
        y += m_generation.size/2;
        if (!ManhattanBounds(x, y)) {
            return null;
        }
        
        int tile = m_atlasIndices[x + y*m_generation.size];
        return m_atlas.AllTiles[tile];
    }
    
    /// <summary>
    /// Returns one of the tile's four corner layers, chosen by which half of the tile the
    /// fractional x and z fall in. Returns 0 outside the diamond.
    /// </summary>
    public int LayerAt(Vector3 worldPos) {
        Vector3 p = transform.InverseTransformPoint(worldPos);
        float xf = p.x;
        float yf = p.z;
        int x = Mathf.FloorToInt(p.x);
        int y = Mathf.FloorToInt(p.z);
        xf -= x;
        yf -= y;
        x += m_generation.size/2;
        y += m_generation.size/2;

        if (!ManhattanBounds(x, y)) {
            return 0;
        }

        int tile = m_atlasIndices[x + y*m_generation.size];
        TerrainAtlas.Tile terrain = m_atlas.AllTiles[tile];
        //Note: X and Y are flipped intentionally

        if (xf > 0.5f) {
            // For example, fractions x 0.7 and z 0.2 select corners[3], while 0.2 and 0.8 select
            // corners[0].
            if (yf > 0.5f) {
                return terrain.corners[1];
            } else {
                return terrain.corners[3];
            }
        } else {
            if (yf > 0.5f) {
                return terrain.corners[0];
            } else {
                return terrain.corners[2];
            }
        }
    }
    
    public bool IsRoadAt(Vector3 pos) {
        TerrainAtlas.Tile spot = TileAt(pos);
        // A tile counts as road when any of its four atlas edges is 0 or more.
        return spot == null ? false : !(spot.edges[0] < 0 && spot.edges[1] < 0 && spot.edges[2] < 0 && spot.edges[3] < 0);
    }

    /// <summary>
    /// Because of ExecuteInEditMode, this also runs in the editor.
    /// </summary>
    void OnEnable() {
        if (m_atlas == null || m_atlas.GetAtlasTexture() == null)
            return;
        Generate();
    }

    void OnDisable() {
        m_filter.sharedMesh = null;
        // The next OnEnable builds a new mesh.
        DestroyImmediate(m_mesh);
        m_mesh = null;
    }

	//Remove or disable if not debugging
	void DrawRoads(Road road) {
		// Draws depth first through the whole tree, one line per parent-child segment.
		if (road == null)
			return ;
		foreach (Road r in road.outward) {
			Gizmos.DrawLine(road.position, r.position);
			DrawRoads(r);
		}
	}
    void OnDrawGizmos() {
        if (m_atlas == null || m_atlas.GetAtlasTexture() == null) {
            return;
        }
        DrawRoads(m_roadCenter);
        // Road ends lie just outside the diamond and are drawn as unit wire cubes.
        foreach(Road r in m_roadEnds) {
            Gizmos.DrawWireCube(r.position, Vector3.one);
        }
    }
}
