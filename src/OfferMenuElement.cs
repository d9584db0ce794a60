/*
 * Stores one layout snapshot of this element's RectTransform for each OfferMenu.Content value, so
 * the same element can take a different position and size in each content mode. The snapshots sit
 * in a serialized array indexed by the enum's integer value. SerializeSave writes or clears the
 * slot for one content, and SerializeLoad reads it back, either restoring the rect and activating
 * the element or deactivating it. Indexing assumes the enum values run from 0 without gaps, since
 * the array length is the number of enum values.
 */
using System;
using UnityEngine;

public class OfferMenuElement : MonoBehaviour
{
    [SerializeField]
    private SerializeData[] serializeData = new SerializeData[0];


    /// <summary>
    /// An inactive element stores null in its slot, which SerializeLoad later treats as absent and
    /// answers by deactivating the element.
    /// </summary>
    public void SerializeSave(OfferMenu.Content content)
    {
        RectTransform rectTransform = (RectTransform)transform;

        SerializeData data = null;

        if (gameObject.activeSelf)
        {
            data = new SerializeData();
            data.Content = content;
            data.AnchoredPosition = rectTransform.anchoredPosition;
            data.AnchorMin = rectTransform.anchorMin;
            data.AnchorMax = rectTransform.anchorMax;
            data.SizeDelta = rectTransform.sizeDelta;
            data.Pivot = rectTransform.pivot;
        }

        int contentIdx = (int)content;
        // Rebuilds the array at the enum's current size on each save and copies the other slots.
        // For example, with three values and an old array of length 2, saving index 2 keeps slots
        // 0 and 1 and fills slot 2.
        int contentsLength = Enum.GetValues(typeof(OfferMenu.Content)).Length;
        SerializeData[] newSerializeData = new SerializeData[contentsLength];
        for (int i = 0; i < newSerializeData.Length; i++)
        {
            if (i == contentIdx)
            {
                newSerializeData[i] = data;
            }
            else if (i < serializeData.Length)
            {
                newSerializeData[i] = serializeData[i];
            }
            else
            {
                newSerializeData[i] = null;
            }
        }

        serializeData = newSerializeData;
    }


    /// <summary>
    /// A slot counts as absent if the index is past the array, the slot is null, or its stored
    /// Content is None.
    /// </summary>
    public void SerializeLoad(OfferMenu.Content content)
    {
        int contentIdx = (int)content;

        bool isNotExist = false;

        if (serializeData.Length <= contentIdx)
        {
            isNotExist = true;
        }
        else if (serializeData[contentIdx] == null)
        {
            isNotExist = true;
        }
        else if (serializeData[contentIdx].Content == OfferMenu.Content.None)
        {
            isNotExist = true;
        }

        if (isNotExist)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);

            RectTransform rectTransform = (RectTransform)transform;

            SerializeData data = serializeData[contentIdx];

            // A slot holding a different content than its index implies is treated as corrupt data
            // and throws.
            if (data.Content != content)
            {
                throw new Exception("OfferMenuElement: Serialized content type missmatch. Require: " + content +
                    "; Serialized: " + data.Content);
            }

            rectTransform.anchoredPosition = data.AnchoredPosition;
            rectTransform.anchorMin = data.AnchorMin;
            rectTransform.anchorMax = data.AnchorMax;
            rectTransform.sizeDelta = data.SizeDelta;
            rectTransform.pivot = data.Pivot;
        }
    }


    /// <summary>
    /// Snapshot of the five RectTransform layout values plus the content it belongs to; private
    /// SerializeField fields let Unity store them, and the properties give access.
    /// </summary>
    [Serializable]
    private class SerializeData
    {
        [SerializeField]
        private OfferMenu.Content content;
        [SerializeField]
        private Vector2 anchoredPosition;
        [SerializeField]
        private Vector2 anchorMin;
        [SerializeField]
        private Vector2 anchorMax;
        [SerializeField]
        private Vector2 sizeDelta;
        [SerializeField]
        private Vector2 pivot;

        public OfferMenu.Content Content
        {
            get { return content; }
            set { content = value; }
        }

        public Vector2 AnchoredPosition
        {
            get { return anchoredPosition; }
            set { anchoredPosition = value; }
        }

        public Vector2 AnchorMin
        {
            get { return anchorMin; }
            set { anchorMin = value; }
        }

        public Vector2 AnchorMax
        {
            get { return anchorMax; }
            set { anchorMax = value; }
        }

        public Vector2 SizeDelta
        {
            get { return sizeDelta; }
            set { sizeDelta = value; }
        }

        public Vector2 Pivot
        {
            get { return pivot; }
            set { pivot = value; }
        }
    }
}
