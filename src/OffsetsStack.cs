/*
 * Stacks child objects along a line that runs from End toward Start. Init must run first: it
 * derives a per-push Step and the masks that mark which axes step. Each Push reparents an object
 * and places it one step beyond the last child on the stepping axes, keeping its old world
 * coordinates on the other axes. When an offset falls below Start, End and every child are shifted
 * by Step * (Capacity + 2).
 */
#region Using Directives

using UnityEngine;

#endregion

public class OffsetsStack : MonoBehaviour
{
	#region Constants

	#endregion

	#region Config

	#endregion

	#region Runtime Data

	#endregion

	#region Cached Components

	#endregion

	#region Properties

	private int Capacity { get; set; }

	private Vector3 Start { get; set; }

	private Vector3 End { get; set; }

	private Vector3 Step { get; set; }

	private Vector3 StepMask { get; set; }

	private Vector3 StepInverseMask { get; set; }

	private int ChildCount
	{
		get { return transform.childCount; }
	}

	#endregion

	#region Unity API

	#endregion

	#region Events Handlers

	#endregion

	#region Other Methods

	public void Init(int capacity, Vector3 preferredStart, Vector3 preferredEnd)
	{
		Capacity = capacity;
		Start = preferredStart;
		End = preferredEnd;

		// Example: Start (0,0,0), End (0,10,0) and capacity 5 give Step (0,2,0), StepMask (0,1,0)
		// and StepInverseMask (1,0,1).
		Step = (End - Start) / Capacity;
		var stepMask = Step;
		stepMask.x = stepMask.x != 0f ? 1 : 0;
		stepMask.y = stepMask.y != 0f ? 1 : 0;
		stepMask.z = stepMask.z != 0f ? 1 : 0;
		var stepInverseMask = stepMask - Vector3.one;
		stepInverseMask *= -1f;

		StepMask = stepMask;
		StepInverseMask = stepInverseMask;
	}

	private bool IsStackOverflow(Vector3 offset)
	{
		return offset.x < Start.x || offset.y < Start.y || offset.z < Start.z;
	}

	private Vector3 CalculateCurrentOffset()
	{
		// With no children the first offset is End - Step, which is (0,8,0) in the Init example;
		// later offsets are measured from the newest child.
		var last = End;
		if (ChildCount > 0)
		{
			last = transform.GetChild(ChildCount - 1).transform.localPosition;
		}

		var stepped = last - Step;
		var masked = stepped;
		masked.Scale(StepMask);
		return masked;
	}

	public void Push(GameObject obj)
	{
		var original = obj.transform.position;
		var originalMasked = original;
		// The object is reparented with worldPositionStays false, so these world coordinates
		// become local ones on the axes that do not step.
		originalMasked.Scale(StepInverseMask);

		var curOffset = CalculateCurrentOffset();

		obj.transform.SetParent(transform, false);
		obj.transform.localPosition = originalMasked + curOffset;

		if (IsStackOverflow(curOffset))
		{
			// With Step (0,2,0) and capacity 5, an offset of -2 is below Start, so End and every
			// child, the new one included, move up by (0,14,0), and that child ends at 12.
			var extensionDelta = Step * (Capacity + 2);
			End += extensionDelta;
			for (int i = 0; i < ChildCount; i++)
			{
				var child = transform.GetChild(i);
				child.localPosition += extensionDelta;
			}
		}
	}

	#endregion

	#region Editor

	#endregion

	#region Debug

	#endregion

	#region Static Section

	#endregion
}
