/*
 * Receives the outcome of a Play in-app review request. On success it starts the review flow over
 * the current foreground activity; on failure it only logs the exception message.
 */
using Com.Google.Android.Play.Core.Review;
using Com.Google.Android.Play.Core.Tasks;
using GalveTor.Services;

namespace GalveTor.Droid
{
    /// <summary>
    /// When the review request succeeds, launches the in-app review flow over the current activity.
    /// </summary>
    public class OnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        readonly IReviewManager reviewManager;

        public OnCompleteListener(IReviewManager reviewManager)
        {
            this.reviewManager = reviewManager;
        }

        public void OnComplete(Task task)
        {
            if (task.IsSuccessful)
            {
                // The task result is the ReviewInfo that LaunchReviewFlow needs.
                reviewManager.LaunchReviewFlow(Xamarin.Essentials.Platform.CurrentActivity, (ReviewInfo)task.Result);
            }
            else
            {
                Logger.Log(this, "Review flow request failed: " + task.Exception?.Message);
            }
        }
    }
}
