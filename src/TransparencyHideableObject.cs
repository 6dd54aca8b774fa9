/*
 * Inspector data: alternate materials swapped in for transparency, and a hiding group.
 */
using UnityEngine;

public class TransparencyHideableObject : MonoBehaviour
{
    public Material[] MaterialsForTransparency;

    public int HidingGroup;
}
