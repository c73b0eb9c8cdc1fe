/*
 * Stores a single object of type T as a BinaryFormatter file at a fixed path. Read returns null if
 * the file is absent or holds another type. Write replaces the file. Delete removes it if present.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TaldaRio
{
    public class Serialized<T> where T : class
    {
        public readonly string Path;

        public Serialized(string path)
        {
            this.Path = path;
        }

        public T Read()
        {
            if (File.Exists(this.Path))
            {
                using (var file = System.IO.File.OpenRead(this.Path))
                {
                    var formatter = new BinaryFormatter();
                    // `as T` turns a stored object of another type into null rather than an
                    // exception.
                    return formatter.Deserialize(file) as T;
                }
            }
                 
            return null;
        }

        public void Write(T val)
        {
            if (File.Exists(this.Path))
                File.Delete(this.Path);

            using (var file = File.Create(this.Path))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(file, val);
            }
        }

        public void Delete()
        {
            if (File.Exists(this.Path))
                File.Delete(this.Path);
        }
    }
}
