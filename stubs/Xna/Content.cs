// Stand-in for Microsoft.Xna.Framework.Content. An asset is a text file under RootDirectory, named
// as the asset (a backslash is a folder separator), of "Key = Value" lines that the asset type's
// constructor reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) { }

        /// <summary>
        /// Relative to the folder of the program.
        /// </summary>
        public string RootDirectory { get; set; }

        /// <summary>
        /// Reads the asset's file into a T, once; later loads of the same asset give the same
        /// object.
        /// </summary>
        public T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory, assetName.Replace('\\', '/'));
                if (!File.Exists(path))
                    throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
                List<KeyValuePair<string, string>> entries = File.ReadAllLines(path)
                    .Where(line => line.Contains("="))
                    .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim()))
                    .ToList();
                asset = Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this, entries }, null);
                loadedAssets[assetName] = asset;
            }
            return (T)asset;
        }

        internal static float[] ParseFloats(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(number => float.Parse(number, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }
}
