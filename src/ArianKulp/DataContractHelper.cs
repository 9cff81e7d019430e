using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;

namespace ArianKulp
{
    /// <summary>
    /// Keeps data contracts as files in the app's isolated storage.
    /// </summary>
    public static class DataContractHelper
    {
        /// <summary>
        /// Reads a T from the file; a file that is not there gives a new T, and so does a failed
        /// read unless throwOnError is set.
        /// </summary>
        public static T LoadContract<T>(string file, bool throwOnError) where T : new()
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(file))
                    {
                        return new T();
                    }
                    using (Stream stream = store.OpenFile(file, FileMode.Open))
                    {
                        return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
                    }
                }
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                return new T();
            }
        }

        /// <summary>
        /// Writes the value over the file; a failed write is dropped unless throwOnError is set.
        /// </summary>
        public static void SaveContract<T>(string file, T value, bool throwOnError)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream stream = store.CreateFile(file))
                {
                    new DataContractSerializer(typeof(T)).WriteObject(stream, value);
                }
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
            }
        }
    }
}
