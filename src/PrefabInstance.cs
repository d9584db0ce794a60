/*
 * Instantiates a prefab as the only child of this object, either on Awake or on the first
 * GetInstance call, and then, unless instantiateOnly is set, fits this object's UI layout to it.
 * For a RectTransform host, CreateInstance either copies the host size onto the instance or sizes
 * the host around the instance with layout components. Which it does depends on whether the parent
 * has an enabled layout group.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabInstance : MonoBehaviour
{
  [SerializeField]
  private GameObject prefab = null;

  [SerializeField]
  private bool instantiateOnAwake = true;

  [SerializeField]
  private bool instantiateOnly = false;

  [SerializeField]
  private bool changeSize = false;

  GameObject instance;
  
  void Awake()
  {
    if (instance == null && instantiateOnAwake)
    {
      CreateInstance();
    }
  }

  public T GetInstance<T>()
  {
    if (instance == null)
    {
      CreateInstance();
    }
    return instance.GetComponent<T>();
  }

  public void CreateInstance(bool isEditor = false)
  {
    // Counts down from the last child, so the indices still to visit stay valid even if a child
    // leaves the hierarchy at once.
    for (var i = transform.childCount - 1; i >= 0; i--)
    {
      transform.GetChild(i).gameObject.DestroyUniversal();
    }

    if (!isEditor)
    {
      instance = Instantiate(prefab);
      instance.transform.SetParent(transform, false);
    }

    if (instantiateOnly)
    {
      return;
    }

    var rect = transform as RectTransform;
    if (rect == null)
    {
      return;
    }
    var prefabRect = (RectTransform)instance.transform;
    if (prefabRect == null)
    {
      return;
    }
    
    if (changeSize)
    {
      prefabRect.sizeDelta = rect.sizeDelta;
    }
    else
    {
      if (HasParentGroup())
      {
        float preferredWidth = LayoutUtility.GetPreferredWidth (prefabRect);
        float preferredHeight = LayoutUtility.GetPreferredHeight (prefabRect);
        GetComponent<ContentSizeFitter>().DestroyUniversal();
        GetComponent<LayoutElement>().DestroyUniversal();
        // A horizontal group is used when the instance has no LayoutElement or has a zero
        // preferred size. It forces the child to expand when either size is zero, so the instance
        // fills the space it is given.
        if (preferredWidth == 0 || preferredHeight == 0 || prefabRect.GetComponent<LayoutElement>() == null)
        {
          AddGroup(preferredWidth == 0 || preferredHeight == 0);
        }
        else
        {
          GetComponent<HorizontalLayoutGroup>().DestroyUniversal();
          // The host now carries the measured preferred size for its parent group, for example 120
          // by 40, and the instance is set to exactly that size.
          var layoutElement = gameObject.AddComponent<LayoutElement>();
          layoutElement.preferredWidth = preferredWidth;
          layoutElement.preferredHeight = preferredHeight;
          prefabRect.sizeDelta = new Vector2(preferredWidth, preferredHeight);
        }
      }
      else
      {
        // With no parent group, a fitter plus a group that does not expand its child shrinks the
        // host to the instance's preferred size.
        GetComponent<LayoutElement>().DestroyUniversal();
        AddFitter();
        AddGroup(false);
      }
    }
  }


  void AddFitter()
  {
    var fitter = GetComponent<ContentSizeFitter>();
    if (fitter == null)
    {
      fitter = gameObject.AddComponent<ContentSizeFitter>();
    }

    fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
    fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
  }


  void AddGroup(bool childForceExpand)
  {
    var group = GetComponent<HorizontalLayoutGroup>();
    if (group == null)
    {
      group = gameObject.AddComponent<HorizontalLayoutGroup>();
    }

    group.childForceExpandWidth = childForceExpand;
    group.childForceExpandHeight = childForceExpand;
    group.childControlWidth = true;
    group.childControlHeight = true;
  }


  /// <summary>
  /// Returns true only when this object does not ignore layout and its parent RectTransform has an
  /// enabled component implementing ILayoutGroup.
  /// </summary>
  bool HasParentGroup()
  {
    var ignorer = gameObject.GetComponent(typeof (ILayoutIgnorer)) as ILayoutIgnorer;
    if (ignorer != null && ignorer.ignoreLayout)
    {
      return false;
    }
    var parentTransform = transform.parent as RectTransform;
    if (parentTransform != null)
    {
      var parentLayoutGroup = parentTransform.GetComponent(typeof(ILayoutGroup)) as Behaviour;
      if (parentLayoutGroup != null && parentLayoutGroup.enabled)
      {
        return true;
      }
    }
    return false;
  }
}
