// Stand-in for SynapseGaming.LightingSystem.Editor and .Serialization: the editor's attributes,
// the editor itself (none is attached here unless a test attaches one), and the reading of saved
// fields. Only the members the project calls.
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SynapseGaming.LightingSystem.Editor
{
    public class SceneEditor
    {
        public bool EditorAttached { get; internal set; }
    }

    public enum ControlType
    {
        XnaColor,
        ColorPicker
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorPropertyAttribute : Attribute
    {
        public EditorPropertyAttribute(bool visible) { }

        public int MajorGrouping { get; set; }
        public int MinorGrouping { get; set; }
        public string Description { get; set; }
        public ControlType ControlType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorNumberPadOptionsAttribute : Attribute
    {
        public EditorNumberPadOptionsAttribute(int decimalplaces, double minimum, double maximum, float step) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EditorCreatedObjectAttribute : Attribute
    {
    }
}

namespace SynapseGaming.LightingSystem.Serialization
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Reads the value saved under name into field. A missing value throws when required,
        /// and otherwise leaves the field as it was. Text, as scene files hold it, is read as a
        /// number, a vector ("x y z") or a matrix (sixteen numbers, row by row).
        /// </summary>
        public static void DeserializeField<T>(ref T field, SerializationInfo info, string name, bool required = true)
        {
            SerializationInfoEnumerator entry = info.GetEnumerator();
            bool found;
            while ((found = entry.MoveNext()) && entry.Name != name) { }
            if (!found)
            {
                if (required)
                    throw new SerializationException("No value saved under " + name);
                return;
            }
            string text = entry.Value as string;
            if (text == null || typeof(T) == typeof(string))
            {
                field = (T)entry.Value;
                return;
            }
            float[] numbers = ContentManager.ParseFloats(text);
            if (typeof(T) == typeof(Vector3))
                field = (T)(object)new Vector3(numbers[0], numbers[1], numbers[2]);
            else if (typeof(T) == typeof(Matrix))
                field = (T)(object)new Matrix(new System.Numerics.Matrix4x4(numbers[0], numbers[1], numbers[2], numbers[3],
                    numbers[4], numbers[5], numbers[6], numbers[7], numbers[8], numbers[9], numbers[10], numbers[11],
                    numbers[12], numbers[13], numbers[14], numbers[15]));
            else
                field = (T)(object)numbers[0];
        }
    }
}
