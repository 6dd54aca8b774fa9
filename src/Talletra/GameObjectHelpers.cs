/*
 * Returns the first loaded active object of type T that Unity finds, or null when there is none.
 */
using System;
using UnityEngine;
using Talletra;


namespace Talletra
{
    public static class GameObjectHelpers
    {
        public static T GetScriptInScene<T>()
            where T : UnityEngine.Object
        {
            return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
        }
    }
}
