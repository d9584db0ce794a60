/*
 * Component that exposes an inspector-set part category for its object.
 */
using UnityEngine;

public class CarPartAttachPoint : MonoBehaviour
{
    [SerializeField]
    private CarPartCategory partCategory;

    public CarPartCategory PartCategory
    {
        get
        {
            return partCategory;
        }
    }
}
