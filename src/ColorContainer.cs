/*
 * Looks up colors by name in a list set in the inspector. The first entry whose name matches
 * exactly and case-sensitively wins. If the list is null or no entry matches, it logs a warning
 * and returns defaultColor.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorContainer : MonoBehaviour
{
    [System.Serializable]
    public class NamedColor
    {
        [SerializeField] private string name = "Unknown";
        [SerializeField] private Color32 color = Color.red;

        public string Name { get { return name; } }
        public Color32 Value { get { return color; } }
    }

    [SerializeField] private List<NamedColor> colors;
    [SerializeField] private Color32 defaultColor;

    public Color GetColor(string name)
    {
        var color = defaultColor;
        bool found = false;

        if (colors != null)
        {
            foreach (var c in colors)
            {
                if (c.Name == name)
                {
                    color = c.Value;
                    found = true;
                    break;
                }
            }
        }

        if (!found)
        {
            Debug.LogWarning("Color not found: " + name);
        }

        // The Color32 value converts implicitly to Color on return.
        return color;
    }
}
