using System.IO;
using System.IO.IsolatedStorage;

namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// This is a helper class to persist data in isolated storage.
    /// </summary>
    public class IsolatedStoragePersister
    {
        /// <summary>
        /// One serializer instance is reused for every save and load of this file.
        /// </summary>
        private readonly XmlObjectSerializer _serializer;

        public IsolatedStoragePersister(string fileName)
        {
            FileName = fileName;

            _serializer = new XmlObjectSerializer();
        }

        public string FileName { get; }

        public void Save<T>(T data)
        {
            // FileMode.Create truncates an existing file, so each save fully replaces the previous
            // contents. The store is assembly-scoped: desktop Mono has no application-scoped one,
            // and the phone's Mono keeps both in the app's own folder.
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Create, FileAccess.Write,
                           FileShare.None, storage))
                {
                    _serializer.SerializeToStream(data, stream);
                }
            }
        }

        /// <summary>
        /// Never throws: a missing file or any read or deserialization failure yields a freshly
        /// constructed T, so callers cannot tell "no data" from "corrupt data".
        /// </summary>
        public T Load<T>() where T : new()
        {
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    if (!FileExists(storage, FileName))
                    {
                        return new T();
                    }

                    using (var stream = new IsolatedStorageFileStream(FileName, FileMode.Open, storage))
                    {
                        return _serializer.DeserializeFromStream<T>(stream);
                    }
                }
            }
            catch
            {
                return new T();
            }
        }

        /// <summary>
        /// Deleting a file that does not exist is a no-op.
        /// </summary>
        public void Delete()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (FileExists(storage, FileName))
                {
                    storage.DeleteFile(FileName);
                }
            }
        }

        /// <summary>
        /// GetFileNames treats the argument as a search pattern, so a name containing wildcards
        /// would match other files too.
        /// </summary>
        private static bool FileExists(IsolatedStorageFile store, string fileName)
        {
            string[] files = store.GetFileNames(fileName);

            return files.Length > 0;
        }
    }
}
