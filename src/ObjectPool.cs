using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Simple object pooling. Objects are stored in the memory.
/// </summary>
/// <typeparam name="T">Component type.</typeparam>
public partial class ObjectPool<T> : MonoBehaviour where T : Component
{
    /// <summary>
    /// Prefab made by the User.
    /// </summary>
    [SerializeField] private T prefab;

    /// <summary>
    /// Capacity controls the initial volume of the pool. If needed, objects will be created in the GetObject method without any errors.
    /// </summary>
    [SerializeField] private int capacity = 10;

    /// <summary>
    /// Holds free objects.
    /// </summary>
    private Stack<T> elements;

    /// <summary>
    /// Set up internal variables.
    /// </summary>
    protected void Awake()
    {
        // Keeps the pool's own object out of any parent layout group.
        if (GetComponent<LayoutElement>() == null)
        {
          gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        }

        // Check the prefab. Assert doesn't affects the release build.
        Assert.IsNotNull(prefab);
        
        // Initialize the stack.
        elements = new Stack<T>();
        
        // Create initial objects according to the capacity.
        for (int i = 0; i < capacity; ++i)
        {
            // Prebuilt objects are inactive and parented under the pool.
            CreateElement();
        }
    }

    /// <summary>
    /// Get object from the pool.
    /// </summary>
    /// <returns>Component.</returns>
    public T GetObject()
    {
        // If no free object, make it.
        if (elements.Count == 0)
        {
            // An empty pool grows by one, so GetObject never fails for lack of objects.
            CreateElement();
        }
        
        // Get object from the pool.
        T obj = elements.Pop();
        // Objects are activated on the way out and deactivated on return, so pooled ones never run
        // active.
        obj.gameObject.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Create a new object.
    /// </summary>
    void CreateElement()
    {
        // Instantiated as a child of the pool, keeping local transform values.
        T ins = Instantiate(prefab, transform, false);
        ins.gameObject.SetActive(false);
        elements.Push(ins);
    }
}
