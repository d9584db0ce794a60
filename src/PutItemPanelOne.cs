/*
 * Shows a single item panel at a given position with a fade. ShowPanel finds the PutItemPanel
 * instance and the CanvasGroup on its first call, wraps the item and fades alpha from 0 to 1.
 * HidePanel fades out and then deactivates the object, and it needs the fade group that ShowPanel
 * has set.
 */
using UnityEngine;
using DG.Tweening;

public class PutItemPanelOne : MonoBehaviour {

  [SerializeField] PrefabInstance panelInstance;
  [SerializeField] float fadeTime;
  [SerializeField] SpriteHolder holderItems;

  PutItemPanel panel;
  CanvasGroup fadeGroup;

  public void ShowPanel(CollectableItem item, int count, Vector3 position) {
    if(panel == null) {
      panel = panelInstance.GetInstance<PutItemPanel>();
    }
    if(fadeGroup == null) {
      fadeGroup = GetComponent<CanvasGroup>();
    }
    transform.position = position;
    PutItemPanel.CollectableItemsWrapper itemWrapper =
      new PutItemPanel.CollectableItemsWrapper(item, count, holderItems);
    panel.Init(itemWrapper, false);
    fadeGroup.alpha = 0f;
    fadeGroup.DOFade(1f, fadeTime);
  }

  public void HidePanel() {
    fadeGroup.DOFade(0f, fadeTime)
      .OnComplete(()=> {
        gameObject.SetActive(false);
      });
  }
}
