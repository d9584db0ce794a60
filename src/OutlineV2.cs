/*
 * Mesh effect that outlines UI geometry by drawing eight copies of the triangle stream in
 * effectColor, shifted toward the eight neighbouring directions, beneath the original. Copies are
 * offset by 1 unit, or by bold when fatShadow is set. When extraDownShadow is on, a ninth, fainter
 * copy sits 2 units lower. Every call works in one static scratch list shared by all instances and
 * empties it before returning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/OutlineV2", 17)]
public class OutlineV2 : BaseMeshEffect {
    /// <summary>
    /// Cleared at the end of each ModifyMesh, so the next call starts from an empty list.
    /// </summary>
    static readonly List<UIVertex> TempVertices = new List<UIVertex>();

	[SerializeField]
	[FormerlySerializedAs("_extraDownShadow")]
	bool extraDownShadow;

    [SerializeField]
    [FormerlySerializedAs("_effectColor")]
    Color effectColor = new Color(0f, 0f, 0f, 0.5f);

    [SerializeField]
    [FormerlySerializedAs("toldShadow")]
    bool fatShadow = false;

    /// <summary>
    /// Outline offset in units, used only when fatShadow is true.
    /// </summary>
    [SerializeField]
    int bold = 1;


    public Color EffectColor {
        get { return effectColor; }
        set {
            effectColor = value;
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
        }
    }

	public bool ExtraDownShadow {
		get { return extraDownShadow; }
		set {
			if( extraDownShadow == value ) {
				return;
			}
			extraDownShadow = value;
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
		}
	}

    public override void ModifyMesh(VertexHelper vh) {
        if (!IsActive()) {
            return;
        }

        vh.GetUIVertexStream(TempVertices);

		var origSize = TempVertices.Count;
		// Worked example: 6 vertices (one quad) need 6 + 48 = 54 slots, or 60 with the down
		// shadow.
		var neededCapacity = origSize + origSize * 8;
		if( extraDownShadow ) {
			neededCapacity += origSize;
		}
		if( TempVertices.Capacity < neededCapacity ) {
			TempVertices.Capacity = neededCapacity;
		}

		// Pads the list with placeholders and moves the originals to the tail, so the outline
		// copies written over the head come first in the stream and the original glyphs draw on
		// top of them.
		var numFakes = neededCapacity - origSize;
		var fakeVertex = UIVertex.simpleVert;
		for( int i = 0; i < numFakes; ++i ) {
            TempVertices.Add( fakeVertex );
        }
        for( int i = 0; i < origSize; ++i ) {
            TempVertices[ numFakes + i ] = TempVertices[ i ];
		}


        var srcIdx = numFakes;
        var destIdx = 0;
        // Right, left, up, down, then the four diagonals, each written into the next block of
        // origSize vertices.
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? bold : 1, 0f);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? -bold : -1, 0f);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, 0, fatShadow ? bold : 1);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, 0, fatShadow ? -bold : -1);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? bold : 1, fatShadow ? bold : 1);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? -bold : -1, fatShadow ? bold : 1);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? -bold : -1, fatShadow ? -bold : -1);
        destIdx += origSize;
        AddVerts(TempVertices, effectColor, srcIdx, destIdx, origSize, fatShadow ? bold : 1, fatShadow ? -bold : -1);

		if( extraDownShadow ) {
			destIdx += origSize;
			var shadowColor = effectColor;
			// The down shadow uses a quarter of the outline alpha and sits 2 units below.
			shadowColor.a = shadowColor.a * 0.25f;
			AddVerts( TempVertices, shadowColor, srcIdx, destIdx, origSize, 0, -2 );
		}

        // Replaces the mesh with the expanded stream, then empties the shared list for the next
        // graphic.
        vh.Clear();
        vh.AddUIVertexTriangleStream(TempVertices);
        TempVertices.Clear();
    }

    /// <summary>
    /// Copies count vertices from srcIndex, shifts each by (x, y), recolours it and writes it at
    /// dstIndex. Sources sit after every destination block, so a copy never overwrites vertices
    /// still to be read.
    /// </summary>
    void AddVerts(List<UIVertex> verts, Color32 color, int srcIndex, int dstIndex, int count, float x, float y) {
        for (var i = 0; i < count; ++i) {
            var vert = verts[srcIndex + i];
            vert.position += new Vector3(x, y);
            vert.color = color;
            verts[dstIndex + i] = vert;
        }
    }
}
