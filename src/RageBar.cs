/*
 * Reuses WaterBar's fill-bar behaviour unchanged and adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RageBar : WaterBar
{
	
}
