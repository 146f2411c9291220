/*
 * Gets a vehicle photo from the camera or the photo library, copies it into the app's photo folder
 * and records it on a vehicle model. ManageVdmPhoto calls GetPhoto, which checks device support,
 * builds media options and calls TakePhoto or PickPhoto; each of those checks and requests
 * permission and shows an alert when it fails. GetPhoto then copies the library's temporary file
 * into the folder from IFeatureService and deletes the temporary copy. When a path comes back,
 * DeletePhotoFile removes the vehicle's previous first photo file and clears its list before the
 * new photo is added and made first. FixPhotoPathsAndFirstPhoto separately re-finds stored photo
 * files by file name inside the photo folder, and PhotoResult carries each outcome back to the
 * caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using PCLStorage;
using Ninject;
using System.Collections.Generic;
using FileSystem = PCLStorage.FileSystem;

namespace GalveTor.Services
{
    public class PhotoService
    {
        /// <summary>
        /// Type object passed as the log source to Logger and AnalyticsManager, since every method
        /// here is static and has no instance to pass.
        /// </summary>
        private static object _this = typeof(PhotoService);

        /// <summary>
        /// Replaces the vehicle's photo only when GetPhoto produced a stored file; otherwise the
        /// model is left untouched. The caller must check Success and ErrorMessage, because a null
        /// ImagePath also arises from cancellation, missing device support or a folder failure.
        /// </summary>
        public static async Task<PhotoResult> ManageVdmPhoto(bool takePhoto, VelmeVikModel vdm)
        {

            // vdm must be non-null: GetPhoto reads its registration to build the file name and
            // throws otherwise.
            PhotoResult photoResult = await GetPhoto(takePhoto, vdm);
            // ImagePath is set only in GetPhoto's successful copy branch, so this test matches
            // PhotoResult.HasTaken.
            if (photoResult.ImagePath != null)
            {
                // Delete the existing photo file
                await DeletePhotoFile(vdm);

                // DeletePhotoFile has already cleared Photos and FirstPhoto when the list had a
                // first entry, so the new photo normally becomes the only one.
                Photo photo = new Photo(photoResult.ImagePath); 

                vdm.PVD.Photos.Add(photo);
                vdm.PVD.FirstPhoto = photo;

            }
            else
            {
                // Also reached when the device lacks support or the folder could not be obtained;
                // ErrorMessage on the result then holds the reason.
                Logger.Log(_this, "PhotoService - TakePhoto returned with no photo; user probably cancelled");
            }

            Logger.Log(_this, "PhotoService - done photoResult:" + photoResult.ToString());
            return photoResult;
        }

        /// <summary>
        /// Checks the Photos permission and requests it only when it is not already granted. It
        /// returns null after showing an alert when permission is denied or the picker throws. Any
        /// other exception produces an alert that offers to send an email containing the page name
        /// and the exception message.
        /// </summary>
        public static async Task<MediaFile> PickPhoto(PickMediaOptions pickMediaOptions)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (status != PermissionStatus.Granted)
            {
                // Request gets to the ask the user the first time, then it gets to go to Settings
                // Android is interesting - photo permission will either give photos OR camera depending upon permission granted
                status = await Permissions.RequestAsync<Permissions.Photos>();
            }
            MediaFile photo = null;
            if (status == PermissionStatus.Granted)
            {
                try
                {
                    photo = await CrossMedia.Current.PickPhotoAsync(pickMediaOptions);   
                }
                catch (FeatureNotSupportedException)
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Photo selection not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
                }
                catch (PermissionException)
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Photo selection not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
                }
                catch (Exception e)
                {
                    GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", GalveTorApp.GetCurrentPage().ToString() + "\n\n" + e.Message, true);
                }
            }
            else
            {
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Photo selection not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
            }
            return photo;
        }

        /// <summary>
        /// Same shape as PickPhoto but for the Camera permission and TakePhotoAsync. A cancelled
        /// capture, a denial or a caught exception all return null.
        /// </summary>
        public static async Task<MediaFile> TakePhoto(StoreCameraMediaOptions storeCameraMediaOptions)
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                // Request gets to the ask the user the first time, then it gets to go to Settings
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            MediaFile photo = null;
            if (status == PermissionStatus.Granted)
            {
                try
                {
                    photo = await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);
                }
                catch (FeatureNotSupportedException)
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Camera not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
                }
                catch (PermissionException)
                {
                    await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Camera not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
                }
                catch (Exception e)
                {
                    GalveTorApp.GetCurrentPage().AlertSendEmail("GalveTor", "Sorry, an error occurred.\n\nPlease email us if you need support.", "Caught Exception", GalveTorApp.GetCurrentPage().ToString() + "\n\n" + e.Message, true);
                }
            }
            else
            {
                await GalveTorApp.GetCurrentPage().DisplayAlertPopup("GalveTor", "Camera not available.\n\nPlease check photo and camera permissions for GalveTor in your device settings.", "OK");
            }
            return photo;
        }

        /// <summary>
        /// Builds the target name from the registration and whole seconds since 0001-01-01 UTC. For
        /// example, registration AB12 with 638000000005000000 ticks gives 63800000000 seconds and
        /// AB12-63800000000.jpg, so two captures for one vehicle within the same second share a
        /// name. The name is used only for camera captures; picked photos keep the library's own
        /// temporary name.
        /// </summary>
        private static async Task<PhotoResult> GetPhoto(bool takePhoto, VelmeVikModel vdm = null)
        {
            string targetFilename = vdm.VehicleDetails.Registration + "-" + (DateTime.UtcNow.Ticks / 10000000).ToString() + ".jpg";
   
            PhotoResult photoResult = new PhotoResult();

            // The media plugin has to be initialised before its capability flags below can be
            // read.
            await CrossMedia.Current.Initialize();

            // Aborts when a capture is requested but the camera is missing or capture is
            // unsupported, or when picking is requested but unsupported. Success becomes false and
            // ImagePath stays null.
            if ((takePhoto && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)) || (!takePhoto && !CrossMedia.Current.IsPickPhotoSupported))
            {
                Logger.Log(_this, "PhotoService - aborted takePhoto:" + takePhoto.ToString() + " IsCameraAvailable:" + CrossMedia.Current.IsCameraAvailable.ToString() +
                                       " IsTakePhotoSupported:" + CrossMedia.Current.IsTakePhotoSupported.ToString() + " IsPickPhotoSupported:" + CrossMedia.Current.IsPickPhotoSupported.ToString());
                photoResult.Success = false;
                if (takePhoto)
                {
                    photoResult.ErrorMessage = "Camera is not available on this device";
                }
                else
                {
                    photoResult.ErrorMessage = "Access to photo album is not available on this device";
                }
            }
            else
            {
                Logger.Log(_this, "PhotoService - photo requested");

                MediaFile photo;

                if (takePhoto)
                {
                    // Camera capture is saved under the GalveTor directory with the generated
                    // name, scaled to fit the size limit, stored without metadata and also written
                    // to the device album.
                    StoreCameraMediaOptions storeCameraMediaOptions = new StoreCameraMediaOptions
                    {
                        Directory = "GalveTor",
                        Name = targetFilename,
                        MaxWidthHeight = Constants.DEFAULT_MAX_IMAGE_SIZE,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        SaveMetaData = false,
                        CompressionQuality = Constants.DEFAULT_COMPRESSION,
                        SaveToAlbum = true
                    };

                    photo = await TakePhoto(storeCameraMediaOptions); 
                } 
                else
                {
                    // Picking applies only size and compression limits, with no directory or name.
                    PickMediaOptions pickMediaOptions = new PickMediaOptions() 
                    {
                        MaxWidthHeight = Constants.DEFAULT_MAX_IMAGE_SIZE,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        CompressionQuality = Constants.DEFAULT_COMPRESSION
                    };
                     
                    photo = await PickPhoto(pickMediaOptions);
                }

                // A null file comes from a cancelled picker or camera or from the permission and
                // exception paths in PickPhoto and TakePhoto. All of these count as success
                // without a path, so HasTaken is false.
                if (photo == null)
                {
                    Logger.Log(_this, "PhotoService - photo not provided");
                    // not a problem; maybe they decided not to save
                    photoResult.Success = true;
                }
                else
                {
                    // IFeatureService is resolved from the Ninject kernel on every call, and a
                    // null folder is treated as failure rather than keeping the temporary file.
                    IFolder targetFolder = await NinjectKernel.Instance.kernel.Get<IFeatureService>().CreateOrGetPhotoFolder();
                    if (targetFolder == null)
                    {
                        Logger.Log(_this, "PhotoService - we did not create the folder and we do not want to use the temporary location - exiting");
                        photoResult.Success = false;
                        photoResult.ErrorMessage = "Unable to store photo, please check permissions";
                    }
                    else
                    {
                        Logger.Log(_this, "PhotoService - photo original path:" + photo.Path);
                        Logger.Log(_this, "PhotoService - targetFolder path:" + targetFolder.Path);

                        // The result is a MediaFile, containing the newly saved file, 
                        // but it's the temporary file so we want to copy it
                        IFile existingFile = await FileSystem.Current.GetFileFromPathAsync(photo.Path);

                        Logger.Log(_this, "PhotoService - copying this file:" + existingFile.Path + " to " + targetFolder?.ToString());
                        // The copy happens before the temporary file is deleted, so the photo is
                        // never without a stored copy. An exception from either step is not caught
                        // here and propagates to the caller.
                        IFile newFile = await existingFile.CopyFileTo(targetFolder);

                        Logger.Log(_this, "PhotoService - deleting temp file existingFile:" + existingFile.Path);
                        await existingFile.DeleteAsync();

                        Logger.Log(_this, "PhotoService - photo success path:" + newFile.Path + " albumPath:" + photo.AlbumPath);
                        photoResult.Success = true;
                        // The copied file's path, not the temporary one, is what ManageVdmPhoto
                        // stores on the Photo.
                        photoResult.ImagePath = newFile.Path;
                    }
                }
            }

            return photoResult;
        }
  
        /// <summary>
        /// Relocates photo files that are no longer at their stored path and resets each vehicle's first photo.
        /// </summary>
        public static async Task FixPhotoPathsAndFirstPhoto(RangeObservableCollection<VelmeVikModel> Vehicles, IFeatureService featureService)
        {
            // A null collection means there is nothing to process, so the method returns without
            // creating the folder.
            if (Vehicles == null)
            {
                return;
            }
            IFolder newBaseFolder = await featureService.CreateOrGetPhotoFolder();

            // Listing the folder means a null or unreadable folder is caught and reported here,
            // and the method returns before any photo path is changed.
            try
            {
                IList<IFile> rootFiles = await newBaseFolder.GetFilesAsync();
            }
            catch (Exception e)
            {
                AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_FIXING_PHOTO_PATHS, _this, e, new Dictionary<string, string>() { { "Path", newBaseFolder == null ? "null" : newBaseFolder.Path } });
                Logger.Log(_this, "FixPhotoPaths error e:" + e.Message);
                return;
            }

            // The separator comes from the platform service so that the file name split below
            // matches how stored paths were built.
            char pathSeparator = featureService.GetFilePathSeparator();

            foreach (VelmeVikModel vdm in Vehicles)
            {
                // Each vehicle has its own try, so a failure on one vehicle is reported and the
                // remaining vehicles are still processed.
                try
                {
                    foreach (Photo photo in vdm.PVD.Photos)
                    {
                        string filePath = photo.LocalFilePath;
                        if (filePath != null)
                        {
                            // Does the image exist?
                            if (await FileSystem.Current.GetFileFromPathAsync(filePath) == null)
                            {
                                // Only the file name is kept and looked up in the current photo
                                // folder. For example, /old/dir/AB12-123.jpg with separator /
                                // gives AB12-123.jpg. A path with no separator is left unchanged
                                // and only logged.
                                int foundIdx = filePath.LastIndexOf(pathSeparator);
                                if (foundIdx != -1)
                                {
                                    String proposedLocalFilename = filePath.Substring(foundIdx + 1);
                                    IFile proposedNewFilename = null;
                                    try
                                    {
                                        // A lookup that throws is treated as not found, which
                                        // leaves proposedNewFilename null and clears the path
                                        // below.
                                        proposedNewFilename = await newBaseFolder.GetFileAsync(proposedLocalFilename);
                                    }
                                    catch (Exception) 
                                    { 
                                        Logger.Log(_this, "PhotoService FixPhotoPaths can't find the file on the device");
                                        // Nothing found, we're done
                                    }

                                    if (proposedNewFilename != null)
                                    {
                                        photo.LocalFilePath = proposedNewFilename.Path;
                                    }
                                    else
                                    {
                                        Logger.Log(_this, "PhotoService FixPhotoPaths could NOT adjust filename so set LocalFilePath to null");
                                        // The Photo stays in the list with a null path; the null
                                        // check above skips it on later runs.
                                        photo.LocalFilePath = null;
                                    }

                                    proposedNewFilename = null;
                                }
                                else
                                {
                                    Logger.Log(_this, "PhotoService FixPhotoPaths couldn't fix filename:" + filePath);
                                }
                            } 

                        }
                    }

                    // First photo wasn't set by the latest version, so we use the first of the remaining photos
                    vdm.PVD.FirstPhoto = vdm.PVD.Photos.FirstOrDefault();
                }
                catch (Exception e)
                {
                    // When an exception stops a vehicle's loop, its FirstPhoto reset is skipped
                    // and no extra properties are sent.
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_FIXING_PHOTO_PATHS, _this, e, null);
                    Logger.Log(_this, "PhotoService FixPhotoPaths error:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Only the first photo's file is considered for deletion from storage, but the whole
        /// Photos list is cleared afterwards. A null vdm is logged and ignored.
        /// </summary>
        public static async Task DeletePhotoFile(VelmeVikModel vdm)
        {
            if (vdm == null)
            {
                Logger.Log(_this, "PhotoService DeletePhotoFile ignoring vdm is null");
                return;
            }

            Logger.Log(_this, "PhotoService - current (old) photo count:" + vdm.PVD.Photos.Count().ToString());

            // Delete the existing photo file
            if (vdm.PVD.Photos.Count > 0)
            {
                Photo firstPhoto = vdm.PVD.Photos.FirstOrDefault();
                if (firstPhoto != null)
                {
                    if (firstPhoto.LocalFilePath != null)
                    {
                        try
                        {
                            IFile oldPhotoFile = await FileSystem.Current.GetFileFromPathAsync(firstPhoto.LocalFilePath);

                            Logger.Log(_this, "PhotoService DeletePhotoFile - deleting path:" + firstPhoto.LocalFilePath);

                            // Counts vehicles in the shared VelmeVikService list whose FirstPhoto
                            // matches by RemoteId, when present, or by LocalFilePath. The file is
                            // deleted only when at most one vehicle refers to it. For example, if
                            // vehicles A and B both point at the same path the count is 2 and the
                            // file is kept, while A alone gives 1 and it is deleted.
                            int matches = VelmeVikService.Instance.Vehicles.Count(arg => (firstPhoto.RemoteId != null && firstPhoto.RemoteId.Equals(arg.PVD.FirstPhoto?.RemoteId)) || (firstPhoto.LocalFilePath != null && firstPhoto.LocalFilePath.Equals(arg.PVD.FirstPhoto?.LocalFilePath)));
                            if (matches <= 1) 
                            {
                                await oldPhotoFile.DeleteAsync();

                                Logger.Log(_this, "PhotoService DeletePhotoFile - double checking deleted...");
                                // Confirm it was actually deleted
                                IFile checkFile = await FileSystem.Current.GetFileFromPathAsync(firstPhoto.LocalFilePath);
                                if (checkFile == null)
                                {
                                    Logger.Log(_this, "PhotoService DeletePhotoFile - confirmed deleted");
                                }
                                else
                                {
                                    Logger.Log(_this, "PhotoService DeletePhotoFile - *WARN* seems to still exist!");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Failures are reported with the path, and execution still continues
                            // to clear the list below.
                            AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_CANT_DELETE_FILE, _this, e, new Dictionary<string, string>() { { "FirstPhotoFilePath", firstPhoto.LocalFilePath } });
                        }
                    }

                    // Runs whether or not the file was deleted, including when other vehicles
                    // still share it, so this vehicle no longer references the photo.
                    vdm.PVD.Photos.Clear();
                    vdm.PVD.FirstPhoto = null;
                }
            }
        }
    }

    /// <summary>
    /// Outcome of a photo request. Success is also true for a cancelled request, so Success alone
    /// does not mean a file was stored.
    /// </summary>
    public class PhotoResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// For example, a cancelled picker gives Success true with a null ImagePath, so HasTaken is
        /// false; only a stored copy makes it true.
        /// </summary>
        public bool HasTaken { get { return Success && ImagePath != null; } }

        /// <summary>
        /// Used by ManageVdmPhoto to log the final result on every path.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[PhotoResult: Success={0}, ErrorMessage={1}, ImagePath={2}, HasTaken={3}]", Success, ErrorMessage, ImagePath, HasTaken);
        }
    }
}
