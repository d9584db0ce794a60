/*
 * UI graphic that draws a list of integers as a row of equal-width colored columns filling its
 * rect. SetRawValues stores the list and marks the mesh dirty. OnPopulateMesh then normalizes each
 * value between the list's minimum and maximum and maps it onto a blue-cyan-green-yellow-red
 * gradient.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valdavio {
    public class AttackHeatMap : Graphic {
        private static readonly Color32 Color1 = Color.blue;
        private static readonly Color32 Color2 = Color.cyan;
        private static readonly Color32 Color3 = Color.green;
        private static readonly Color32 Color4 = Color.yellow;
        private static readonly Color32 Color5 = Color.red;
        private readonly UIVertex[] tempVerts = new UIVertex[4];

        private List<int> rawValues = new List<int>();

        public void SetRawValues(List<int> values) {
            // Keeps the caller's list reference, so changing that list later needs another
            // SetRawValues call to redraw.
            rawValues = values;

            SetVerticesDirty();
        }


        protected override void OnPopulateMesh(VertexHelper vh) {
            // Rect edges are computed relative to the pivot; for example, width 200 with pivot x
            // 0.5 gives x = -100 and x2 = 100.
            float x = (-rectTransform.pivot.x) * rectTransform.rect.width;
            float x2 = (1.0f - rectTransform.pivot.x) * rectTransform.rect.width;
            float y = (-rectTransform.pivot.y) * rectTransform.rect.height;
            float y2 = (1.0f - rectTransform.pivot.y) * rectTransform.rect.height;
            // With 4 values over 200 units, each column is 50 wide; an empty list draws nothing
            // because the loop never runs.
            float width = (x2 - x) / rawValues.Count;

            int min = int.MaxValue;
            int max = int.MinValue;
            foreach (int value in rawValues) {
                if (value < min) min = value;
                if (value > max) max = value;
            }

            vh.Clear();

            for (int i = 0; i < rawValues.Count; i++) {
                float startX = x + i * width;
                float endX = startX + width;

                // Рассчитываем цвет для текущего значения
                int value = rawValues[i];
                // Equal values, or a single value, map to 0, so all columns are blue.
                float blendFactor = max > min ? (float)(value - min) / (max - min) : 0f;
                Color32 currentColor;

                // Each quarter of the range blends two neighboring colors; for example, min 10,
                // max 50 and value 30 give 0.5, which lands on pure green.
                if (blendFactor < 0.25f)
                    currentColor = Color32.Lerp(Color1, Color2, blendFactor * 4);
                else if (blendFactor < 0.5f)
                    currentColor = Color32.Lerp(Color2, Color3, (blendFactor - 0.25f) * 4);
                else if (blendFactor < 0.75f)
                    currentColor = Color32.Lerp(Color3, Color4, (blendFactor - 0.5f) * 4);
                else
                    currentColor = Color32.Lerp(Color4, Color5, (blendFactor - 0.75f) * 4);

                // Создаем временные вершины и добавляем квадраты
                var vert1 = UIVertex.simpleVert;
                // Corners go bottom-left, top-left, top-right, bottom-right for AddUIVertexQuad,
                // and tempVerts is reused across columns.
                vert1.position = new Vector3(startX, y);
                vert1.color = currentColor;
                tempVerts[0] = vert1;

                var vert2 = UIVertex.simpleVert;
                vert2.position = new Vector3(startX, y2);
                vert2.color = currentColor;
                tempVerts[1] = vert2;

                var vert3 = UIVertex.simpleVert;
                vert3.position = new Vector3(endX, y2);
                vert3.color = currentColor;
                tempVerts[2] = vert3;

                var vert4 = UIVertex.simpleVert;
                vert4.position = new Vector3(endX, y);
                vert4.color = currentColor;
                tempVerts[3] = vert4;

                vh.AddUIVertexQuad(tempVerts);
            }
        }
    }
}
