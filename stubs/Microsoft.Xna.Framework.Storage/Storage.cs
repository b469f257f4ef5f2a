// Small working replacement for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not
// have. Only what Engine.Save calls: the one device is chosen at once and is always connected; a
// container is a folder under the user's local application data named after the container, and
// its files are real files.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageContainer(displayName), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return ((Task<StorageContainer>)result).Result;
        }

        static IAsyncResult Complete<T>(T value, AsyncCallback callback)
        {
            var task = Task.FromResult(value);
            if (callback != null)
                callback(task);
            return task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string _folder;

        internal StorageContainer(string name)
        {
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), name);
            Directory.CreateDirectory(_folder);
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(_folder, file)); }

        public void DeleteFile(string file) { File.Delete(Path.Combine(_folder, file)); }

        public Stream CreateFile(string file) { return File.Create(Path.Combine(_folder, file)); }

        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(_folder, file), mode); }

        public void Dispose() { }
    }
}
