/*
 * Maps relative paths onto the app's local data folder as StorageFile and StorageFolder objects,
 * and builds copy, existence, delete, text read/write and image loading on top of them. Most
 * operations first go through PathToFile or PathToFolder. These walk the folder chain one segment
 * at a time and return null if any step throws. Callers treat that null as absent and skip the
 * work. Write paths call CreateFoldersToFile first so the intermediate folders exist before the
 * file is created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using IxteRex.Helpers;

namespace IxteRex.Bridge
{
    public class FileBridge
    {
        /// <summary>
        /// Every relative path is resolved from this root, and an empty folder path means the root
        /// itself.
        /// </summary>
        private static StorageFolder baseFolder = ApplicationData.Current.LocalFolder;

        public static async Task Copy(string relSource, string relDest)
        {
            var savedSourceFile = await PathToFile(relSource);
            // A missing or unreachable source makes Copy a silent no-op instead of an exception.
            if (savedSourceFile == null)
                return;
            var destFolder = await CreateFoldersToFile(relDest);

            // The new file's name comes from the last part of relDest, and an existing file with
            // that name is overwritten.
            await savedSourceFile.CopyAsync(destFolder, Path.GetFileName(relDest), NameCollisionOption.ReplaceExisting);
        }

        public static async Task<bool> Exists(string relFile)
        {
            var savedFile = await PathToFile(relFile);

            return savedFile != null;
        }

        public static async Task Delete(string relFile)
        {
            var savedFile = await PathToFile(relFile);

            if (savedFile != null)
                await savedFile.DeleteAsync();
        }

        public static async Task DeleteFolderWithFiles(string relFolder)
        {
            var savedFolder = await PathToFolder(relFolder);

            if (savedFolder != null)
            {
                // Each file listed here is deleted in turn before the folder itself is deleted.
                var files = await savedFolder.GetFilesAsync();

                foreach (StorageFile f in files)
                    await f.DeleteAsync();

                await savedFolder.DeleteAsync();
            }
        }

        public static async Task<string> ReadAllText(string relFile)
        {
            var savedFile = await PathToFile(relFile);
            return await FileIO.ReadTextAsync(savedFile);
        }

        public static async Task WriteAllText(string relFile, string data)
        {
            // Folders must exist before PathToFile can walk to them, and create=true then replaces
            // any existing file, so the text overwrites the file rather than appending to it.
            await CreateFoldersToFile(relFile);
            var savedFile = await PathToFile(relFile, true);
            await FileIO.WriteTextAsync(savedFile, data);
        }

        public static async Task<StorageFile> PathToFile(string relFile, bool create = false)
        {
            try
            {
                // Item2 is the bare file name used below, while the folder part is resolved
                // separately through PathToFolder.
                Tuple<List<string>, string> pathFile = Path.ParsePath(relFile);

                var searchFolder = await PathToFolder(Path.GetFileFolderPath(relFile));

                if (create)
                    return await searchFolder.CreateFileAsync(pathFile.Item2, CreationCollisionOption.ReplaceExisting);
                else
                    return await searchFolder.GetFileAsync(pathFile.Item2);
            }
            catch (Exception ex)
            {
                // Every failure, such as a missing folder or file, becomes null for the caller.
                return null;
            }
        }

        public static async Task<StorageFolder> PathToFolder(string relFolder)
        {
            try
            {
                if (relFolder == "")
                    return baseFolder;

                // Each segment is opened inside the previous one, so a missing segment throws and
                // the catch turns it into null.
                var splitFolder = relFolder.Split(Consts.DirSep);
                var theFolder = baseFolder;

                foreach (var tmpFolder in splitFolder)
                    theFolder = await theFolder.GetFolderAsync(tmpFolder);

                return theFolder;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static async Task<BitmapImage> StorageFileToBitmapImage(StorageFile savedStorageFile)
        {
            // The stream is disposed only after SetSourceAsync has finished, so the returned
            // bitmap has already read the image.
            using (IRandomAccessStream savedFileStream = await savedStorageFile.OpenAsync(Windows.Storage.FileAccessMode.Read))
            {
                BitmapImage bi = new BitmapImage();
                await bi.SetSourceAsync(savedFileStream);
                return bi;
            }
        }

        public static async Task<StorageFolder> CreateFoldersToFile(string relFile)
        {
            try
            {
                var dirsFile = Path.ParsePath(relFile);
                var tmpFolder = baseFolder;

                // OpenIfExists reuses existing folders, so only missing levels are created, and a
                // path with no directories returns the base folder.
                foreach (var tmpDir in dirsFile.Item1)
                    tmpFolder = await tmpFolder.CreateFolderAsync(tmpDir, CreationCollisionOption.OpenIfExists);

                return tmpFolder;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
