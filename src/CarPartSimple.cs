/*
 * Concrete car part that adds nothing to the CarPartBase behaviour.
 */
using UnityEngine;

public class CarPartSimple : CarPartBase
{
}
