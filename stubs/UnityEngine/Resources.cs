// Stand-in for the Unity engine: Resources.Load of the text assets that ship with the project
// (001_BravoRo/Resources, copied to the output folder as Resources/), and TextAsset.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed partial class Resources
    {
        /// <summary>Loads "path" (without extension) as a TextAsset; other asset kinds are not shipped and load as null.</summary>
        public static Object Load(string path)
        {
            string folder = Path.Combine(EngineLoop.ResourcesFolder, Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                    return new TextAsset(name, File.ReadAllBytes(file));
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.m_done = true;
            return op;
        }
    }

    public partial class TextAsset : Object
    {
        private readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            m_name = name;
            m_bytes = bytes;
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_bytes); }
        }
    }
}
