/*
 * Backs up the user's garage to the server and restores it from the server, working on the shared
 * VelmeVikService.Vehicles collection. Backup runs in a fixed order: check already-uploaded first
 * photos still exist remotely, upload first photos that have not been uploaded yet, save the
 * garage locally, then send all vehicles to the server. Restore fetches the server garage,
 * confirms with the user if it holds fewer vehicles, deletes local photo files, swaps the
 * collection contents and saves. Both methods drive a spinner through Hub ProgressEvent messages
 * and return null on success or newline-joined error text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GalveTor.Models.Entities;
using Rg.Plugins.Popup.Pages;
using PubSub;

namespace GalveTor.Services
{
    public class BackupService
    {
        public ILocalStorageService StorageSevice { get; private set; }
        public SimpleService SimpleService { get; private set; }
        public VelmeVikService VelmeVikService { get; private set; }
        public AuthService AuthService { get; private set; }
        public IFeatureService FeatureService { get; private set; }
        public PhotoService PhotoService { get; private set; }

        private readonly Hub hub = Hub.Default;

        /// <summary>
        /// VelmeVikService is not injected; it is always taken from the VelmeVikService.Instance
        /// singleton, so backup and restore act on the same garage as the rest of the app.
        /// </summary>
        public BackupService(ILocalStorageService storageService, SimpleService simpleService, AuthService authService, IFeatureService featureService, PhotoService photoService)
        {
            this.StorageSevice = storageService;
            this.SimpleService = simpleService;
            this.VelmeVikService = VelmeVikService.Instance;
            this.AuthService = authService;
            this.FeatureService = featureService;
            this.PhotoService = photoService;
        }

        /// <summary>
        /// Returns null when nothing went wrong, otherwise a message for the caller to show. Every
        /// exit publishes dismissSpinner, including exits when the spinner was never shown for an
        /// auto backup.
        /// </summary>
        public async Task<string> BackupGarage(BaseContentPage callingPage, bool isAutoBackup = false)
        {
            // Auto backups run silently, so only a manual backup shows the spinner.
            if(!isAutoBackup)
            {
                hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Garage backup in progress..."));
            }

            int photoUploadErrors = 0;
            bool backupGarageSuccess = true;

            StringBuilder stringBuilder = new StringBuilder();

            // The login check and its alert apply only to manual backups; an auto backup goes
            // straight to the upload path.
            if (!isAutoBackup && !AuthService.IsLoggedIn())
            {
                await callingPage.DisplayAlertPopup("GalveTor", "You must be logged in", "OK", null, null);
                backupGarageSuccess = false;
                stringBuilder.AppendLine("Backup failed - you are not logged in.");
            }
            else
            {
                RangeObservableCollection<VelmeVikModel> vehicles = VelmeVikService.Vehicles;

                int photoCount = 0;
                int missingCount = 0;
                // This first pass counts the vehicles whose photo needs uploading and, for manual
                // backups, verifies photos that were already uploaded. Because IsBackupRequired
                // needs a null RemoteId, a vehicle is either counted or checked, never both.
                foreach (VelmeVikModel vdm in vehicles)
                {
                    if(IsBackupRequired(vdm))
                    {
                        photoCount++;
                    }

                    // check we can reach the server and that the first photo if re-uploaded 
                    // doesn't come back in error 
                    string remoteId = vdm?.PVD?.FirstPhoto?.RemoteId;
                    if (!isAutoBackup && remoteId != null)
                    {
                        GalveTor.Models.Entities.PhotoMissingResponse photoMissingResponse = await SimpleService.GetImageMetadata(remoteId);
                        if (!photoMissingResponse.Success)
                        {
                            Logger.Log(this, "BackupGarage - Unable to check image:" + remoteId + " result:" + photoMissingResponse);
                            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                            // Returns at once, before any upload or save. The spinner has to be
                            // dismissed here because the common exit at the end is skipped.
                            return photoMissingResponse.ServiceMessage;
                        }
                        if(photoMissingResponse.Missing)
                        {
                            Logger.Log(this, "BackupGarage - image no longer exists for:" + remoteId + " result:" + photoMissingResponse);
                            // Clearing RemoteId makes IsBackupRequired true for this vehicle (if
                            // it still has a local file) on a later run. That matters only later,
                            // since this run stops at the missingCount check below.
                            vdm.PVD.FirstPhoto.RemoteId = null;
                            missingCount++;
                        }
                    }
                }

                if(missingCount > 0)
                {
                    hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                    // For example, two missing photos give "A total of 2 images no longer exist on
                    // the server". Nothing is uploaded or saved in that case.
                    return "Data Backup Issue\n\n" + "A total of " + missingCount + " images no longer exist on the server\n\nPlease contact us";
                }

                Logger.Log(this, "BackupGarage Detected photoCount:" + photoCount.ToString());
                if (photoCount > 0)
                {
                    int photoIndex = 0;
                    // IsBackupRequired is evaluated again, so photoIndex runs 1..photoCount,
                    // logged as "Photo backup 1 of 3" and so on.
                    foreach (VelmeVikModel vdm in vehicles)
                    {
                        if (IsBackupRequired(vdm))
                        {
                            photoIndex++;
                            Logger.Log(this, "Photo backup " + photoIndex.ToString() + " of " + photoCount.ToString());
                            PhotoUploadResponse photoUploadResponse = await SimpleService.BackupVdmPhotosToServer(vdm, FeatureService);
                            // A failed upload does not stop the backup. Its message is collected
                            // and the garage is still saved and sent, while backupGarageSuccess
                            // stays true.
                            if (!photoUploadResponse.Success)
                            {
                                photoUploadErrors++;
                                stringBuilder.AppendLine(photoUploadResponse.ServiceMessage);
                            }
                        }
                    }
                }
                Logger.Log(this, "BackupGarage Photo backups completed");

                Logger.Log(this, "BackupGarage Saving Garage");
                // The garage is saved locally before the server copy is sent.
                await VelmeVikService.SaveGarage(true, false, false);
                Logger.Log(this, "BackupGarage Saved Garage");

                Logger.Log(this, "BackupGarage sending to server");
                StartupResponse backupResponse = await SimpleService.BackupGarageToServer(VelmeVikService.Vehicles, false, this.StorageSevice);
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("success", backupResponse.Success.ToString());
                dictionary.Add("isAutoBackup", isAutoBackup.ToString());
                // The analytics event records both the server result and whether this was an auto
                // backup.
                AnalyticsManager.RegisterEvent(this, Constants.ANALYTIC_EVENT_GARAGE_BACKED_UP, dictionary);

                if (!backupResponse.Success)
                {
                    backupGarageSuccess = false;
                    stringBuilder.AppendLine(backupResponse.ServiceMessage);
                }
                Logger.Log(this, "BackupGarage sent to server");
            }

            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
            Logger.Log(this, "BackupGarage completed photoUploadErrors:" + photoUploadErrors + " backupSuccess:" + backupGarageSuccess);
            // Photo errors and the server error share one builder. A successful garage backup with
            // one failed photo still returns that photo's message.
            return stringBuilder.Length == 0 ? null : stringBuilder.ToString();
        }

        /// <summary>
        /// True only when the vehicle has a first photo that has not been uploaded (null RemoteId)
        /// and has a non-empty local file path. A null vehicle, PVD or photo yields false through
        /// the null-conditional chain, and a null path makes the lifted "&gt; 0" comparison false.
        /// </summary>
        private static bool IsBackupRequired(VelmeVikModel vdm)
        {
            return 
                vdm?.PVD?.FirstPhoto != null &&
                vdm?.PVD?.FirstPhoto.RemoteId == null &&
                vdm?.PVD?.FirstPhoto.LocalFilePath != null &&
                vdm?.PVD?.FirstPhoto.LocalFilePath.Length > 0;
        }

        /// <summary>
        /// Replaces the local garage with the server copy. Returns null on success, "Restore
        /// aborted." if the user cancels, or an error or "no vehicles" message.
        /// </summary>
        public async Task<string> RestoreGarage(BaseContentPage callingPage)
        {
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring from backup..."));

            StringBuilder stringBuilder = new StringBuilder();

            if (!AuthService.IsLoggedIn())
            {
                await callingPage.DisplayAlertPopup("GalveTor", "You must be logged in", "OK", null, null);
                Logger.Log(this, "RestoreGarage detected user not logged in");
                stringBuilder.AppendLine("Backup failed - you are not logged in.");
            }
            else
            {
                RangeObservableCollection<VelmeVikModel> vehicles = VelmeVikService.Vehicles;
                KeyFactory keyFactory = new KeyFactory();

                Logger.Log(this, "RestoreGarage getting garage from server");
                GarageRestoreResponse restoreResponse = await SimpleService.GetGarageFromServer();
                if (!restoreResponse.Success)
                {
                    Logger.Log(this, "RestoreGarage problem getting garage from server");
                    stringBuilder.AppendLine(restoreResponse.ServiceMessage);
                }
                else
                {
                    Logger.Log(this, "RestoreGarage retrieved garage from server okay");
                    // An empty backup leaves the local vehicles untouched.
                    if (restoreResponse.Vehicles.Count == 0)
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                        String msg = "There were no vehicles in the backup";
                        await callingPage.DisplayAlertPopup("GalveTor", msg, "OK", null, null);
                        Logger.Log(this, "RestoreGarage " + msg);
                        return msg;
                    }
                    // For example, 5 vehicles on the device and 3 in the backup triggers this
                    // prompt. The spinner is dismissed first so the popup is visible, then shown
                    // again if the user picks Restore.
                    if (restoreResponse.Vehicles.Count < vehicles.Count)
                    {
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
                        if (!await callingPage.DisplayAlertPopup("GalveTor", "There are fewer vehicles in the backup than currently saved on your device." +
                                                                "\n\nOn your device:" + vehicles.Count +
                                                                "\nIn the backup:" + restoreResponse.Vehicles.Count +
                                                                "\n\nAre you sure you want to restore from backup?"
                                                                , "Restore", "Cancel", null))
                        {
                            String msg = "Restore aborted.";
                            Logger.Log(this, "RestoreGarage " + msg);
                            return msg;
                        }
                        hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.displaySpinner, "Restoring from backup..."));
                    }

                    // must loop round and delete all photos before we clear the vehicles collection
                    foreach (VelmeVikModel vdm in vehicles)
                    {
                        // Vehicles without a first photo have no file to delete and are only
                        // logged.
                        if (vdm?.PVD?.FirstPhoto != null)
                        {
                            Logger.Log(this, "RestoreGarage deleting photo for " + vdm.VehicleDetails.Registration);
                            await PhotoService.DeletePhotoFile(vdm);
                        }
                        else
                        {
                            Logger.Log(this, "RestoreGarage no photo to delete for " + vdm.VehicleDetails.Registration);
                        }
                    }

                    Logger.Log(this, "RestoreGarage clearing old vehicles");
                    // The collection is emptied and refilled in place rather than replaced, so
                    // code holding VelmeVikService.Vehicles sees the restored vehicles.
                    vehicles.Clear();
                    Logger.Log(this, "RestoreGarage injecting new vehicles");
                    vehicles.AddRange(restoreResponse.Vehicles);

                    await VelmeVikService.Instance.PatchGarageData();
                    
                    // if not saved the silent autobackup will kick in and notice no reg key
                    // and backup the newly restored garage meaning a useless backup which is the new restored garage
                    await VelmeVikService.SaveGarage(true, true, false);
                }
            }

            String result = stringBuilder.Length == 0 ? null : stringBuilder.ToString();
            Logger.Log(this, "RestoreGarage completed with errors:'" + result + "'");
            hub.Publish(new ProgressEvent(ProgressEvent.ProgressEventEnum.dismissSpinner));
            return result;
        }
    }
}
