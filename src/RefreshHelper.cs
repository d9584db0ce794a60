/*
 * Registry of UI components keyed by arbitrary objects, used to reset a layout and then fill it
 * again. Push stores each component with its original preferred size (LayoutElement) or anchored
 * position (RectTransform). ClearAll kills stored tweens, restores those originals, disables
 * animators, resets canvas alpha and hides every element. Each setter looks up a component by key,
 * activates its object and applies one value, so after ClearAll only the elements set again become
 * visible.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RefreshHelper
{
  private Dictionary<object, RefreshHelper.ComponentData> elements = new Dictionary<object, RefreshHelper.ComponentData>();

  public void Push(object key, Component target)
  {
    RefreshHelper.ComponentData componentData = new RefreshHelper.ComponentData();
    componentData.Target = target;
    LayoutElement component1 = target as LayoutElement;
    if ((UnityEngine.Object) component1 != (UnityEngine.Object) null)
      componentData.OriginalPreferedSize = new Vector2(component1.preferredWidth, component1.preferredHeight);
    RectTransform component2 = target as RectTransform;
    if ((UnityEngine.Object) component2 != (UnityEngine.Object) null)
      componentData.OriginalAnchoredPosition = component2.anchoredPosition;
    // Dictionary.Add throws for a duplicate key, so each key can be pushed only once.
    this.elements.Add(key, componentData);
  }

  public void ClearAll()
  {
    foreach (KeyValuePair<object, RefreshHelper.ComponentData> element in this.elements)
    {
      this.ClearComponent(element.Value);
      // Every element is hidden whatever its component type; the setters below reactivate them one
      // by one.
      element.Value.Target.gameObject.SetActive(false);
    }
  }

  private void ClearComponent(RefreshHelper.ComponentData data)
  {
    if (data.Tween != null)
    {
      Tween tween = data.Tween;
      // KillAndNull nulls only the local copy, so the stored field is cleared separately.
      TweenUtils.KillAndNull<Tween>(ref tween, false);
      data.Tween = (Tween) null;
    }
    Component target = data.Target;
    // Only one reset branch applies, tried in the order Animator, RectTransform, CanvasGroup,
    // LayoutElement; other component types only lose their tween.
    Animator animator1 = target as Animator;
    if ((UnityEngine.Object) animator1 != (UnityEngine.Object) null)
    {
      animator1.enabled = false;
      animator1.runtimeAnimatorController = (RuntimeAnimatorController) null;
    }
    else
    {
      RectTransform rectTransform = target as RectTransform;
      if ((UnityEngine.Object) rectTransform != (UnityEngine.Object) null)
      {
        rectTransform.localScale = Vector3.one;
        rectTransform.anchoredPosition = data.OriginalAnchoredPosition;
      }
      else
      {
        CanvasGroup canvasGroup = target as CanvasGroup;
        if ((UnityEngine.Object) canvasGroup != (UnityEngine.Object) null)
        {
          canvasGroup.alpha = 1f;
        }
        else
        {
          LayoutElement layoutElement = target as LayoutElement;
          if (!((UnityEngine.Object) layoutElement != (UnityEngine.Object) null))
            return;
          layoutElement.preferredWidth = data.OriginalPreferedSize.x;
          layoutElement.preferredHeight = data.OriginalPreferedSize.y;
        }
      }
    }
  }

  public T GetElement<T>(object key) where T : Component
  {
    // If the stored component is not a T, `as` yields null and the caller fails on its next member
    // access.
    return this.GetData(key).Target as T;
  }

  public RefreshHelper.ComponentData GetData(object key)
  {
    RefreshHelper.ComponentData componentData;
    if (!this.elements.TryGetValue(key, out componentData))
      throw new Exception("Not found element for RefreshHelper: " + (object) key);
    return componentData;
  }

  public void Text(object key, string text)
  {
    TextV2 element = this.GetElement<TextV2>(key);
    element.gameObject.SetActive(true);
    element.text = text;
  }

  public void ImageColor(object key, Color color)
  {
    Image element = this.GetElement<Image>(key);
    element.gameObject.SetActive(true);
    element.color = color;
  }

  public void TextColor(object key, Color color)
  {
    TextV2 element = this.GetElement<TextV2>(key);
    element.gameObject.SetActive(true);
    element.color = color;
  }

  public void ImageSprite(object key, Sprite sprite)
  {
    Image element = this.GetElement<Image>(key);
    element.gameObject.SetActive(true);
    element.sprite = sprite;
    element.SetNativeSize();
  }

  public void LocalScale(object key, Vector3 scale)
  {
    RectTransform element = this.GetElement<RectTransform>(key);
    element.gameObject.SetActive(true);
    element.localScale = scale;
  }

  public void Activate(object key)
  {
    // Uses the indexer directly, so an unknown key throws KeyNotFoundException instead of
    // GetData's message.
    this.elements[key].Target.gameObject.SetActive(true);
  }

  public void Animator(object key, RuntimeAnimatorController animator, string stateName)
  {
    Animator element = this.GetElement<Animator>(key);
    element.gameObject.SetActive(true);
    element.runtimeAnimatorController = animator;
    element.enabled = true;
    element.Play(stateName, 0, 0.0f);
    // Needs an Image on the animator's object; it is resized to its sprite's native size after
    // playback starts at the state's beginning.
    element.gameObject.GetComponent<Image>().SetNativeSize();
  }

  public void CanvasGroupAlpha(object key, float alpha)
  {
    CanvasGroup element = this.GetElement<CanvasGroup>(key);
    element.gameObject.SetActive(true);
    element.alpha = alpha;
  }

  public T GetInstance<T>(object key)
  {
    PrefabInstance element = this.GetElement<PrefabInstance>(key);
    element.gameObject.SetActive(true);
    return element.GetInstance<T>();
  }

  /// <summary>
  /// Mutable record for one element; callers may store a Tween here, and ClearComponent kills it.
  /// </summary>
  public class ComponentData
  {
    public Component Target { get; set; }

    public Vector2 OriginalPreferedSize { get; set; }

    public Vector2 OriginalAnchoredPosition { get; set; }

    public Tween Tween { get; set; }
  }
}
