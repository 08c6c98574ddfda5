// Stands in for the Windows Runtime's Windows.Storage where there is none (the Linux test build):
// the app's local folder and settings on the real file system, with only the members the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using IOPath = System.IO.Path;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption { ReplaceExisting = 1, FailIfExists = 2, OpenIfExists = 3 }

    public enum NameCollisionOption { ReplaceExisting = 1, FailIfExists = 2 }

    public enum FileAccessMode { Read = 0, ReadWrite = 1 }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }
        public ApplicationDataContainer LocalSettings { get; }

        private ApplicationData()
        {
            // In this stub the local folder is LocalState under the program's own folder and the
            // settings are one settings.json beside it, unlike Windows, which keeps both in the
            // app package's data folder.
            var root = IOPath.Combine(AppContext.BaseDirectory, "LocalState");
            Directory.CreateDirectory(root);
            LocalFolder = new StorageFolder(root);
            LocalSettings = new ApplicationDataContainer(IOPath.Combine(AppContext.BaseDirectory, "settings.json"));
        }
    }

    public sealed class ApplicationDataContainer
    {
        public ApplicationDataContainerSettings Values { get; }

        internal ApplicationDataContainer(string file)
        {
            Values = new ApplicationDataContainerSettings(file);
        }
    }

    // Keeps each value with its type, so that it comes back as the type it was stored as.
    public sealed class ApplicationDataContainerSettings
    {
        private readonly string file;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
            foreach (var pair in stored)
                values[pair.Key] = Convert.ChangeType(pair.Value[1], Enum.Parse<TypeCode>(pair.Value[0]), CultureInfo.InvariantCulture);
        }

        public object this[string key]
        {
            get { lock (values) return values.TryGetValue(key, out var value) ? value : null; }
            set
            {
                lock (values)
                {
                    if (value == null)
                        values.Remove(key);
                    else
                        values[key] = value;
                    var stored = values.ToDictionary(pair => pair.Key, pair => new[] {
                        Convert.GetTypeCode(pair.Value).ToString(), Convert.ToString(pair.Value, CultureInfo.InvariantCulture) });
                    File.WriteAllText(file, JsonSerializer.Serialize(stored));
                }
            }
        }
    }

    public interface IStorageFile
    {
        string Path { get; }
    }

    public sealed class StorageFolder
    {
        public string Path { get; }

        internal StorageFolder(string path)
        {
            Path = path;
        }

        public Task<StorageFolder> GetFolderAsync(string name)
        {
            var path = IOPath.Combine(Path, name);
            if (name.Length == 0 || !Directory.Exists(path))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            var path = IOPath.Combine(Path, name);
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException("Cannot create a file when that file already exists.");
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            var path = IOPath.Combine(Path, name);
            if (!Directory.Exists(Path) || !File.Exists(path))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return Task.FromResult(new StorageFile(path));
        }

        public Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            var path = IOPath.Combine(Path, name);
            if (!Directory.Exists(Path))
                throw new FileNotFoundException("The system cannot find the path specified.", Path);
            if (File.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException("Cannot create a file when that file already exists.");
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult(new StorageFile(path));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(Path).Select(f => new StorageFile(f)).ToList();
            return Task.FromResult(files);
        }

        public Task DeleteAsync()
        {
            if (!Directory.Exists(Path))
                throw new FileNotFoundException("The system cannot find the file specified.", Path);
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    public sealed class StorageFile : IStorageFile
    {
        public string Path { get; }

        internal StorageFile(string path)
        {
            Path = path;
        }

        // ms-appx:/// is the folder the app runs from.
        public static Task<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            if (uri.Scheme != "ms-appx")
                throw new ArgumentException("The URI is not an ms-appx URI.", nameof(uri));
            var path = IOPath.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (!File.Exists(path))
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            return Task.FromResult(new StorageFile(path));
        }

        public Task<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName)
        {
            return CopyAsync(destinationFolder, desiredNewName, NameCollisionOption.FailIfExists);
        }

        public Task<StorageFile> CopyAsync(StorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("The system cannot find the file specified.", Path);
            var destination = IOPath.Combine(destinationFolder.Path, desiredNewName);
            File.Copy(Path, destination, option == NameCollisionOption.ReplaceExisting);
            return Task.FromResult(new StorageFile(destination));
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("The system cannot find the file specified.", Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            var access = accessMode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite;
            IRandomAccessStream stream = new FileRandomAccessStream(new FileStream(Path, FileMode.Open, access, FileShare.ReadWrite));
            return Task.FromResult(stream);
        }

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            IRandomAccessStreamWithContentType stream = new FileRandomAccessStream(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return Task.FromResult(stream);
        }
    }

    public static class FileIO
    {
        public static Task<string> ReadTextAsync(IStorageFile file)
        {
            return File.ReadAllTextAsync(file.Path);
        }

        public static Task WriteTextAsync(IStorageFile file, string contents)
        {
            return File.WriteAllTextAsync(file.Path, contents);
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        /// <summary>
        /// Stream is this stub's own member. The Windows Runtime interface has no such property and
        /// is turned into a .NET stream by extension methods instead.
        /// </summary>
        Stream Stream { get; }

        ulong Size { get => (ulong)Stream.Length; set => Stream.SetLength((long)value); }

        void Seek(ulong position) => Stream.Position = (long)position;
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        public Stream Stream { get; } = new MemoryStream();

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    public static class RandomAccessStream
    {
        // Copies from the source's position to the destination's, as the Windows Runtime does.
        public static async Task<ulong> CopyAsync(IRandomAccessStream source, IRandomAccessStream destination)
        {
            var start = destination.Stream.Position;
            await source.Stream.CopyToAsync(destination.Stream);
            return (ulong)(destination.Stream.Position - start);
        }
    }

    internal sealed class FileRandomAccessStream : IRandomAccessStreamWithContentType
    {
        public Stream Stream { get; }

        public FileRandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
