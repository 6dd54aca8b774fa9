using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini.Host
{
    /// <summary>
    /// What a Unity scene file would hold, built in code: UI objects, and the generic routine that
    /// fills a component's empty inspector fields as a scene would.
    /// </summary>
    public static class SceneKit
    {
        private static readonly Dictionary<Type, Type> _concrete = new Dictionary<Type, Type>
        {
            { typeof(Graphic), typeof(Image) },
            { typeof(Selectable), typeof(Button) },
            { typeof(Collider), typeof(BoxCollider) },
            { typeof(UnityEngine.Renderer), typeof(MeshRenderer) },
            { typeof(Joint), typeof(FixedJoint) },
            { typeof(Texture), typeof(Texture2D) },
        };

        /// <summary>A UI object (with a RectTransform) under parent.</summary>
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        public static T Ui<T>(string name, Transform parent) where T : Component
        {
            return Ui(name, parent, typeof(T)).GetComponent<T>();
        }

        /// <summary>
        /// Fills the component's null public fields of Unity object types: a GameObject or a
        /// component gets a new child object named after the field (carrying that component, whose
        /// own fields are filled in turn), an asset gets a blank one.
        /// </summary>
        public static T Fill<T>(T component, int depth = 8) where T : Component
        {
            fill(component, depth, new List<Type>());
            return component;
        }

        private static void fill(Component component, int depth, List<Type> filling)
        {
            if (depth <= 0 || component == null) return;
            filling.Add(component.GetType());
            foreach (var f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
                if ((UnityEngine.Object)f.GetValue(component) != null) continue;
                Type type = f.FieldType;
                Type concrete;
                if (_concrete.TryGetValue(type, out concrete)) type = concrete;
                if (type.IsAbstract || filling.Contains(type)) continue;
                if (type == typeof(GameObject))
                    f.SetValue(component, Ui(f.Name, component.transform));
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                    f.SetValue(component, Ui(f.Name, component.transform).transform);
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    var child = Ui(f.Name, component.transform);
                    var c = child.GetComponent(type) ?? child.AddComponent(type);
                    f.SetValue(component, c);
                    fill(c, depth - 1, filling);
                }
                else
                {
                    var asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
                    asset.name = f.Name;
                    f.SetValue(component, asset);
                }
            }
            filling.Remove(component.GetType());
        }

        /// <summary>A banner: child 0 an Image, child 1 a Text.</summary>
        public static Transform Banner(string name, Transform parent)
        {
            var banner = Ui(name, parent);
            Ui("Image", banner.transform, typeof(Image));
            Ui("Text", banner.transform, typeof(Text));
            return banner.transform;
        }

        /// <summary>A list row: child 0 → child 0 Text (position); child 1 Image → child 0 Text (name); child 2 Image → child 0 Text (points).</summary>
        public static GameObject ScoreRow(string name, Transform parent)
        {
            var row = Ui(name, parent, typeof(Image));
            Ui("Text", Ui("Position", row.transform).transform, typeof(Text));
            Ui("Text", Ui("Name", row.transform, typeof(Image)).transform, typeof(Text));
            Ui("Text", Ui("Points", row.transform, typeof(Image)).transform, typeof(Text));
            return row;
        }
    }
}
