using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups among all descendants of a GameObject (children, grandchildren, ...; not the object
/// itself), active or not, depth first.
/// </summary>
public static class GameObjectDescendantsExtensions
{
    /// <summary>
    /// null when no descendant has that name.
    /// </summary>
    public static GameObject GetDescendantWithName(this GameObject gameObject, string name)
    {
        foreach (Transform child in gameObject.transform)
        {
            if (child.gameObject.name == name)
            {
                return child.gameObject;
            }
            var found = child.gameObject.GetDescendantWithName(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// null when no descendant has a T.
    /// </summary>
    public static T GetComponentInDescendance<T>(this GameObject gameObject) where T : Component
    {
        var components = gameObject.GetComponentsInDescendance<T>();
        return components.Count > 0 ? components[0] : null;
    }

    public static List<T> GetComponentsInDescendance<T>(this GameObject gameObject) where T : Component
    {
        var result = new List<T>();
        addComponentsOfDescendants(gameObject.transform, result);
        return result;
    }

    private static void addComponentsOfDescendants<T>(Transform parent, List<T> result) where T : Component
    {
        foreach (Transform child in parent)
        {
            var component = child.gameObject.GetComponent<T>();
            if (component != null)
            {
                result.Add(component);
            }
            addComponentsOfDescendants(child, result);
        }
    }
}
