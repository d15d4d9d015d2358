// Stand-in for Brarovo.Framework.Xml.SafeObjectStateSaver: XmlSerializer state files, written to a temp file then swapped in.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Brarovo.Framework.Xml
{
    public enum LoadState
    {
        Ok,
        NotFound,
        Corrupted,
    }

    public static class SafeObjectStateSaver
    {
        public static LoadState TryLoadFromFileSafe<T>(string path, out T result)
        {
            result = default(T);
            if (!File.Exists(path))
                return LoadState.NotFound;
            try
            {
                using (var stream = File.OpenRead(path))
                    result = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                return result == null ? LoadState.Corrupted : LoadState.Ok;
            }
            catch (InvalidOperationException)
            {
                return LoadState.Corrupted;
            }
        }

        public static void SaveToFile<T>(string path, T state)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            var temp = path + ".tmp";
            using (var stream = File.Create(temp))
                new XmlSerializer(typeof(T)).Serialize(stream, state);
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }
    }
}
