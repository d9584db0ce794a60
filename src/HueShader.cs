/*
 * Shifts the hue of a UI Image's colours by writing a colour matrix built from hueDegrees into the
 * _HueMatrix property of the material the Image renders with. When copyHueMaterial is set, a
 * private copy of materialHue is made so that the asset itself is not changed; otherwise
 * materialHue is edited directly. OnEnable remembers the Image's current material, assigns the hue
 * material and applies the matrix, and OnDisable and DestroyMaterial put the remembered material
 * back. The component also runs in edit mode, so outside play mode the copy is destroyed with
 * DestroyImmediate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class HueShader : MonoBehaviour {
	[SerializeField]
	private Material materialHue;

	[SerializeField]
	private bool copyHueMaterial = true;

	[SerializeField]
	private bool realistic;

	[SerializeField]
	[Range(-180f, 180f)]
	private float hueDegrees = 120f;

	private Image image;

	private Material originalMaterial;

	private Material copiedHueMaterial;

	private int hueMatrixPropertyId;

	/// <summary>
	/// Looks up the id on first use and caches it; zero marks an id that has not been looked up
	/// yet.
	/// </summary>
	private int HueMatrixPropertyId {
		get {
			return (hueMatrixPropertyId != 0) ? hueMatrixPropertyId : (hueMatrixPropertyId = Shader.PropertyToID("_HueMatrix"));
		}
	}

	private Image Image {
		get {
			return image ?? (image = GetComponent<Image>());
		}
	}

	public float HueDegrees {
		get {
			return hueDegrees;
		}
		set {
			hueDegrees = value;
			// A change made while the component is disabled is stored and applied by the next
			// OnEnable.
			if (base.isActiveAndEnabled) {
				ApplyHue();
			}
		}
	}

	private void OnEnable() {
		// Taken before UpdateMaterial replaces it, so the Image can be restored later.
		originalMaterial = Image.material;
		UpdateMaterial();
		ApplyHue();
	}

	private void OnDisable() {
		// In edit mode the copy is destroyed on every disable. In play mode it is kept until
		// OnDestroy, and OnEnable reuses it because UpdateMaterial only creates a copy when there
		// is none.
		if (!Application.isPlaying) {
			DestroyMaterial();
		}
		image.material = originalMaterial;
	}

	private void OnDestroy() {
		DestroyMaterial();
	}

	public void ChangeHueDegrees(int value) {
		hueDegrees = value;
		if (base.isActiveAndEnabled) {
			ApplyHue();
		}
	}

	private void ApplyHue() {
		// Returns without doing anything when the selected material is missing, for example when
		// copy mode is on but materialHue was never set.
		Material material = (!copyHueMaterial) ? materialHue : copiedHueMaterial;
		if (material == null) {
			return;
		}
		float angleInRadians = hueDegrees * ((float)Math.PI / 180f);
		Matrix4x4 value = (!realistic) ? CreateSimpleHueMatrix(angleInRadians) : CreateRealisticHueMatrix(angleInRadians);
		material.SetMatrix(HueMatrixPropertyId, value);
	}

	/// <summary>
	/// Builds the matrix as L + cos·A + sin·B, where every row of L holds the luminance weights
	/// 0.213/0.715/0.072. At 0 degrees, L + A is the 3x3 identity, so the colours are unchanged.
	/// </summary>
	private Matrix4x4 CreateRealisticHueMatrix(float angleInRadians) {
		float num = Mathf.Cos(angleInRadians);
		float num2 = Mathf.Sin(angleInRadians);
		Matrix4x4 identity = default(Matrix4x4);
		Matrix4x4 a = default(Matrix4x4);
		Matrix4x4 a2 = default(Matrix4x4);
		identity.SetRow(0, new Vector4(0.213f, 0.715f, 0.072f));
		identity.SetRow(1, new Vector4(0.213f, 0.715f, 0.072f));
		identity.SetRow(2, new Vector4(0.213f, 0.715f, 0.072f));
		a.SetRow(0, new Vector4(0.787f, -0.715f, -0.072f));
		a.SetRow(1, new Vector4(-0.213f, 0.285f, -0.072f));
		a.SetRow(2, new Vector4(-0.213f, -0.715f, 0.928f));
		a2.SetRow(0, new Vector4(-0.213f, -0.715f, 0.928f));
		a2.SetRow(1, new Vector4(0.143f, 0.14f, -0.283f));
		a2.SetRow(2, new Vector4(-0.787f, 0.715f, 0.072f));
		return MatrixUtils.Sum(MatrixUtils.Sum(identity, MatrixUtils.Mul(num, a)), MatrixUtils.Mul(num2, a2));
	}

	/// <summary>
	/// Rotates colours about the grey axis (1,1,1)/√3 using I + sin·K + (1−cos)·K², where K is the
	/// cross-product matrix of that axis. Because K maps grey to zero, grey pixels stay grey at any
	/// angle.
	/// </summary>
	private Matrix4x4 CreateSimpleHueMatrix(float angleInRadians) {
		float num = Mathf.Cos(angleInRadians);
		float num2 = Mathf.Sin(angleInRadians);
		Vector3 vector = new Vector3(1f, 1f, 1f).normalized;
		Matrix4x4 a = default(Matrix4x4);
		a.SetRow(0, new Vector4(0f, 0f - vector.z, vector.y));
		a.SetRow(1, new Vector4(vector.z, 0f, 0f - vector.x));
		a.SetRow(2, new Vector4(0f - vector.y, vector.x, 0f));
		Matrix4x4 b = MatrixUtils.Sum(Matrix4x4.identity, MatrixUtils.Mul(num2, a));
		b = MatrixUtils.Sum(b, MatrixUtils.Mul(1f - num, a * a));
		return b;
	}

	/// <summary>
	/// Makes the Image's material match copyHueMaterial. It drops the copy when copying is off,
	/// creates the copy once when copying is on and a source exists, and then assigns the material
	/// for the current mode, even if that material is null.
	/// </summary>
	public void UpdateMaterial() {
		if (!copyHueMaterial && copiedHueMaterial != null) {
			DestroyMaterial();
		} else if (copyHueMaterial && copiedHueMaterial == null && materialHue != null) {
			copiedHueMaterial = new Material(materialHue);
			UnityEngine.Object o = copiedHueMaterial;
			o.name += "(Copy)";
			Image.material = copiedHueMaterial;
		}
		if (copyHueMaterial) {
			Image.material = copiedHueMaterial;
		} else {
			Image.material = materialHue;
		}
	}

	/// <summary>
	/// Destroys only the private copy, never materialHue. Play mode uses the deferred Destroy and
	/// edit mode uses DestroyImmediate.
	/// </summary>
	private void DestroyMaterial() {
		if (copiedHueMaterial != null) {
			if (Application.isPlaying) {
				UnityEngine.Object.Destroy(copiedHueMaterial);
			} else {
				UnityEngine.Object.DestroyImmediate(copiedHueMaterial);
			}
			copiedHueMaterial = null;
			if (image != null) {
				image.material = originalMaterial;
			}
		}
	}
}
