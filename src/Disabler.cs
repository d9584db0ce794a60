/*
 * Grays out UI elements by enabling a MaterialGroupReplacer on their transform, which is added on
 * first use with the given material or the default greenish grayscale one. The Selectable variant
 * also sets interactable to the same flag.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Disabler
{
	public static void SetUIElementInteractableOrGrayscale(Selectable selectable, bool interactableAndNotGrayscale, Material grayscaleMaterial = null)
	{
		ChangeMaterial(selectable.transform, interactableAndNotGrayscale, grayscaleMaterial);
		selectable.interactable = interactableAndNotGrayscale;
	}

	public static void SetUIElementGrayscale(Transform transform, bool grayscale, Material grayscaleMaterial = null)
	{
		// The grayscale flag is inverted because ChangeMaterial takes the interactable sense.
		ChangeMaterial(transform, grayscale == false, grayscaleMaterial);
	}

	private static void ChangeMaterial(Transform transform, bool interactable, Material grayscaleMaterial = null)
	{
		MaterialGroupReplacer materialGroupReplacer = transform.GetComponent<MaterialGroupReplacer>();
		// A replacer is created only when graying. Its material is set only at creation, so a
		// later call with another material keeps the first one.
		if (materialGroupReplacer == null && !interactable)
		{
			materialGroupReplacer = transform.gameObject.AddComponent<MaterialGroupReplacer>();
			if (grayscaleMaterial == null)
			{
				grayscaleMaterial = Materials.Instance.UIGrayscaleGreenish;
			}
			materialGroupReplacer.Material = grayscaleMaterial;
		}
		if (materialGroupReplacer != null)
		{
			// Re-enabling an element only disables the replacer, which stays on the object for
			// reuse.
			materialGroupReplacer.enabled = !interactable;
		}
	}
}
