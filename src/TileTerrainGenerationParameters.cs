using System;
using UnityEngine;

/// <summary>
/// Represents arbitrary terrain generation parameters.
/// We will probably want more data like name / UI representation in the future.
/// @see http://msdn.microsoft.com/en-us/library/z0w1kczw(v=vs.80).aspx
/// </summary>
public partial class TileTerrain  {
	[Serializable]
	public partial class GenerationParameters  {
	    /// <summary>
	    /// The default seed is the low 16 bits of the clock, so it differs each time an object is
	    /// made.
	    /// </summary>
	    public int randomSeed = ((int)DateTime.Now.Ticks) & 0x0000ffff;   // use low bits for the seed
	    public int version = 1;
	    
	    /// <summary>
	    /// Map width in tiles. Generate rounds an odd value up to even.
	    /// </summary>
	    public int size = 58;
	    public int baseLayer = 1;
	    /// <summary>
	    /// Manhattan radius in tiles around the centre where roads may only run straight.
	    /// </summary>
	    public int stableArea = 7;
	    public float bumpScale = 0.5f;

	    public Layer[] layers = new Layer[]{
	        new Layer(2, 0.01f, 1.5f, 0.7f)
	    };

	    public LineLayer[] lineLayers = new LineLayer[] {
	        new LineLayer(0, 0.02f, 0.015f)
	    };
	}
}

public partial class TileTerrain  {
    public partial class GenerationParameters  {
/// <summary>
/// Holds the random generation layer data for a single terrain layer.
/// We really should have random layers offset from each other, but this generation code doesnt actually mask multiple layers
/// which is a pretty laughable bug.
/// </summary>
    [Serializable]
    public partial class Layer {
        public int index = 1;
        public float seedChance = 0.01f;
        public float growthChance = 1f;
        /// <summary>
        /// Generate limits this to 0.95 so growth always ends.
        /// </summary>
        public float growthDecay = 0.7f;

        public Layer() {
        
        }
        public Layer(int i, float s, float c, float d) {
            index = i;
            seedChance = s;
            growthChance = c;
            growthDecay = d;
        }
    }
    }
}

public partial class TileTerrain  {
    public partial class GenerationParameters  {
/// <summary>
/// This generates a network of lines, not my best work because it looks like a maze-like-thing
/// </summary>
    [Serializable]
    public partial class LineLayer {
        public int index;
        /// <summary>
        /// Rolled per tile outside the stable area, before branchChance.
        /// </summary>
        public float turnChance = 0.05f;
        public float branchChance = 0.001f;
    
        public LineLayer() {
        
        }
        public LineLayer(int i, float t, float b) {
            index = i;
            turnChance = t;
            branchChance = b;
        }
    }
    }
}
