using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Small helpers the scene classes use to lay out objects as the editor would.</summary>
    public static class SceneObjects
    {
        public static GameObject Create(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            if (parent != null)
                go.transform.SetParent(parent);
            return go;
        }

        public static Text CreateText(string name, Transform parent, string text = "")
        {
            Text label = Create(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }
    }
}
