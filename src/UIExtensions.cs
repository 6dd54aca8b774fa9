/*
 * Instantiates prefabs from Resources, names each copy after the last segment of its path and
 * activates it. It can also parent the copy under another object while keeping the copy's local
 * layout.
 */
using UnityEngine;

public static class UIExtensions
{

    public static GameObject AddChildUIPrefab(this GameObject parent, string resourcePath)
    {
        return AddUIPrefab(resourcePath, parent);
    }

	public static GameObject AddUIPrefab(string resourcePath, GameObject parent = null)
    {
        GameObject prefab = GameObject.Instantiate(Resources.Load<GameObject>(resourcePath));
        var pathSplit = resourcePath.Split('/');
        // For example, "UI/Popups/Shop" gives a copy named "Shop" instead of Unity's default
        // "Shop(Clone)".
        prefab.name = pathSplit[pathSplit.Length - 1];
        prefab.SetActive(true);
        if (parent != null)
        {
            return AddUIChild(parent, prefab);
        }
        else
        {
            return prefab;
        }
    }

    public static GameObject AddUIChild(this GameObject parent, GameObject child)
    {
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
