/*
 * Adds a recursive depth-first name search to transforms; the parent itself is never compared,
 * only its descendants.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Utils
{
    public static class TransformExtensions
    {
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            foreach(Transform child in parent)
            {
                if(child.name == name)
                    return child;
            
                // A match under an earlier child wins over a later sibling with the same name.
                Transform found = FindDeepChild(child, name);
                if(found)
                    return found;
            }
            return null;
        }
    }
}
