// Stand-in for the Windows Runtime host, not the real platform: app settings and the app's local
// folder as plain files in one folder (WINRT_LOCALSTATE, else CrmField.Win8App under the user's
// local application data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static ApplicationData _current;

        private ApplicationData(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "LocalState"));
            LocalSettings = new ApplicationDataContainer(Path.Combine(folder, "settings.json"));
            LocalFolder = new StorageFolder(Path.Combine(folder, "LocalState"));
        }

        public static ApplicationData Current => _current ?? (_current = new ApplicationData(
            Environment.GetEnvironmentVariable("WINRT_LOCALSTATE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrmField.Win8App")));

        public ApplicationDataContainer LocalSettings { get; }

        public StorageFolder LocalFolder { get; }
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string file)
        {
            Values = new PropertySet(file);
        }

        public PropertySet Values { get; }
    }

    /// <summary>
    /// Settings kept as strings in a JSON file; a missing key reads as null, as on Windows.
    /// </summary>
    public sealed class PropertySet
    {
        private readonly string _file;

        internal PropertySet(string file)
        {
            _file = file;
        }

        public object this[string key]
        {
            get
            {
                Dictionary<string, string> values = Read();
                return values.TryGetValue(key, out string value) ? value : null;
            }
            set
            {
                Dictionary<string, string> values = Read();
                // Each value is kept as its ToString() text, so a number or bool written here
                // reads back as a string. On Windows, settings keep the value's type.
                if (value == null) values.Remove(key);
                else values[key] = value.ToString();
                File.WriteAllText(_file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private Dictionary<string, string> Read() =>
            File.Exists(_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) : new Dictionary<string, string>();
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public sealed class StorageFolder
    {
        private readonly string _path;

        internal StorageFolder(string path)
        {
            _path = path;
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            string file = System.IO.Path.Combine(_path, name);
            if (!File.Exists(file)) throw new FileNotFoundException("The file does not exist.", file);
            return Task.FromResult(new StorageFile(file));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string file = System.IO.Path.Combine(_path, desiredName);
            // FailIfExists and GenerateUniqueName both hand back the existing file unchanged here.
            // On Windows, FailIfExists throws and GenerateUniqueName creates the file under a new,
            // numbered name.
            if (options == CreationCollisionOption.ReplaceExisting || !File.Exists(file)) File.WriteAllBytes(file, new byte[0]);
            return Task.FromResult(new StorageFile(file));
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IInputStream> OpenSequentialReadAsync() => Task.FromResult<IInputStream>(new InputStream(File.OpenRead(Path)));
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
    }

    internal sealed class InputStream : IInputStream
    {
        internal InputStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose() => Stream.Dispose();
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream) => ((InputStream)windowsRuntimeStream).Stream;

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile windowsRuntimeFile) => Task.FromResult<Stream>(File.OpenWrite(windowsRuntimeFile.Path));
    }
}
