// Stands in for the PCLStorage package: FileSystem.Current, IFolder and IFile over the real file system.
// LocalStorage is the app's files folder (Xamarin.Essentials.FileSystem.AppDataDirectory), as on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName = 0, ReplaceExisting = 1, FailIfExists = 2, OpenIfExists = 3 }

    public enum FileAccess { Read = 0, ReadAndWrite = 1 }

    /// <summary>
    /// Only part of PCLStorage's IFile: RenameAsync and MoveAsync are absent here.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken));
        Task DeleteAsync(CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Only part of PCLStorage's IFolder: GetFolderAsync, GetFoldersAsync, CheckExistsAsync and
    /// DeleteAsync are absent here.
    /// </summary>
    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken));
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// RoamingStorage and GetFolderFromPathAsync of PCLStorage's IFileSystem are absent here.
    /// </summary>
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken));
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new FileSystemFolder(Xamarin.Essentials.FileSystem.AppDataDirectory);

        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<IFile>(path != null && System.IO.File.Exists(path) ? new FileSystemFile(path) : null);
        }
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        /// <summary>
        /// Works synchronously on the calling thread, as do the other methods here; PCLStorage
        /// first switches off the main thread.
        /// </summary>
        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)
                : new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!System.IO.File.Exists(Path))
                throw new FileNotFoundException("File not found: " + Path, Path);
            System.IO.File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    public class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
        public string Path { get; }

        // The name to use for a new file or folder, or null when an existing one is to be opened.
        string Resolve(string desiredName, CreationCollisionOption option, Func<string, bool> exists)
        {
            var target = System.IO.Path.Combine(Path, desiredName);
            if (!exists(target))
                return target;
            switch (option)
            {
                case CreationCollisionOption.OpenIfExists:
                    return null;
                case CreationCollisionOption.ReplaceExisting:
                    return target;
                case CreationCollisionOption.FailIfExists:
                    throw new IOException("File already exists: " + target);
                default:
                    var stem = System.IO.Path.GetFileNameWithoutExtension(desiredName);
                    var ext = System.IO.Path.GetExtension(desiredName);
                    for (int n = 2; ; n++)
                    {
                        var candidate = System.IO.Path.Combine(Path, stem + " (" + n + ")" + ext);
                        if (!exists(candidate))
                            return candidate;
                    }
            }
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            Directory.CreateDirectory(Path);
            var target = Resolve(desiredName, option, System.IO.File.Exists);
            if (target == null)
                return Task.FromResult<IFile>(new FileSystemFile(System.IO.Path.Combine(Path, desiredName)));
            using (new FileStream(target, FileMode.Create, System.IO.FileAccess.ReadWrite)) { }
            return Task.FromResult<IFile>(new FileSystemFile(target));
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException("File not found: " + path, path);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!Directory.Exists(Path))
                throw new DirectoryNotFoundException("Folder not found: " + Path);
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList());
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var target = Resolve(desiredName, option, Directory.Exists);
            if (target == null)
                return Task.FromResult<IFolder>(new FileSystemFolder(System.IO.Path.Combine(Path, desiredName)));
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(target))
                Directory.Delete(target, true);
            Directory.CreateDirectory(target);
            return Task.FromResult<IFolder>(new FileSystemFolder(target));
        }

        public override string ToString() => Path;
    }
}
