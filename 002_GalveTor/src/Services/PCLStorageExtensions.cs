/*
 * Copies a file into a folder under the same name, replacing any file already there. The contents
 * are streamed from source to destination, and the new file is returned. The cancellation token is
 * passed to each step.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;

namespace GalveTor.Services
{
    public static class PCLStorageExtensions
    {
        public static async Task<IFile> CopyFileTo(this IFile file, IFolder destinationFolder, CancellationToken cancellationToken = default)
        {

            IFile destinationFile = await destinationFolder.CreateFileAsync(file.Name, CreationCollisionOption.ReplaceExisting, cancellationToken);

            using (Stream outFileStream = await destinationFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite, cancellationToken))
            using (Stream sourceStream = await file.OpenAsync(PCLStorage.FileAccess.Read, cancellationToken))
            {
                // The copy uses an 81920-byte buffer, and both streams are disposed when the using
                // block ends, even if the copy fails or is cancelled.
                await sourceStream.CopyToAsync(outFileStream, 81920, cancellationToken);
            }
            return destinationFile;

        }

    }
}
