/*
 * While enabled, and in edit mode too, gives every Graphic under this object, inactive ones
 * included, the material materialToSet. Each Graphic's previous material is remembered, and
 * disabling puts it back. Setting Material while enabled restores the old materials and applies
 * the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MaterialGroupReplacer : MonoBehaviour
{
	[SerializeField] private Material materialToSet;

	private bool isEnabled;
	private Dictionary<Graphic, Material> savedMaterials = new Dictionary<Graphic, Material>();
	/// <summary>
	/// This shared scratch list is cleared after each use, so it holds nothing between calls.
	/// </summary>
	private static List<Graphic> tempList = new List<Graphic>();

	public Material Material
	{
		set
		{
			materialToSet = value;
			if (isEnabled)
			{
				ActivateGrayscale(false);
				ActivateGrayscale(true);
			}
		}
	}

	private void OnEnable()
	{
		isEnabled = true;
		ActivateGrayscale(true);
	}

	private void OnDisable()
	{
		ActivateGrayscale(false);
		isEnabled = false;
	}

	private void ActivateGrayscale(bool value)
	{
		if (value)
			ApplyGrayscaleMaterial();
		else
			RestoreMaterials();
	}

	private void ApplyGrayscaleMaterial()
	{
		GetComponentsInChildren(true, tempList);

		foreach (var graphic in tempList)
		{
			// Default materials are stored as null, so restoring sets null and the Graphic falls
			// back to its default. Dictionary.Add throws on a duplicate key, so each apply must be
			// followed by a restore before the next apply.
			savedMaterials.Add(graphic, graphic.material == graphic.defaultMaterial ? null : graphic.material);
			graphic.material = materialToSet;
		}
		
		tempList.Clear();
	}

	private void RestoreMaterials()
	{
		foreach (var rendererMaterialPair in savedMaterials)
		{
			Graphic graphic = rendererMaterialPair.Key;
			// Graphics destroyed since the apply compare equal to null and are skipped.
			if (graphic == null)
				continue;

			graphic.material = rendererMaterialPair.Value;
		}
		
		savedMaterials.Clear();
	}
}
