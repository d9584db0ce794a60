/*
 * On Start, places an effect object according to a serialized category. World detaches it to the
 * scene root and keeps its world position. The two TimeOrderEffects categories push it onto the
 * game controller's stacked effects, and one of them first shifts its position through
 * ApplySpriteOffsetY. TimeOrderApplyOnFreeze defers that push until the animation raises a freeze
 * event. None leaves it untouched.
 */
using UnityEngine;

public class ApplyParentByCategory : MonoBehaviour 
{
    [SerializeField]
    private ParentCategory category;

    public enum ParentCategory
    {
        None,
        World,
        TimeOrderEffectsApplyOffset,
        TimeOrderEffects,
        TimeOrderApplyOnFreeze
    }

    private void Start()
    {
        ApplyCategory(category);
    }

    private void ApplyCategory(ParentCategory category)
    {
        switch (category) {
            case ParentCategory.World:
                // Passing true keeps the current world position, rotation and scale after leaving
                // the parent.
                transform.SetParent(null, true);
                break;
            case ParentCategory.TimeOrderEffectsApplyOffset:
                transform.position = ApplySpriteOffsetY.Get(transform.position);
                GameController.Instance.StackedEffects.Push(gameObject);
                break;
            case ParentCategory.TimeOrderEffects:
                GameController.Instance.StackedEffects.Push(gameObject);
                break;
            case ParentCategory.TimeOrderApplyOnFreeze:
                // Reuses an existing handler so a second one is not added and the subscription
                // lands on the component that raises the event.
                var freezeEventHandler = gameObject.GetComponent<AnimationEventHandler>();
                if (freezeEventHandler == null) {
                    freezeEventHandler = gameObject.AddComponent<AnimationEventHandler>();
                }
                freezeEventHandler.AnimationFreeze += ApplyParentOnAnimationFreeze;
                break;
        }
    }

    private void ApplyParentOnAnimationFreeze()
    {
        GameController.Instance.StackedEffects.Push(gameObject);
    }
}
