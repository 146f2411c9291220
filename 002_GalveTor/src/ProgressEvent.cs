using System;

namespace GalveTor
{
    /// <summary>
    /// Progress event.
    /// </summary>
    public class ProgressEvent
    {
        /// <summary>
        /// The progress event.
        /// </summary>
        public enum ProgressEventEnum
        {
            /// <summary>
            /// The no event.
            /// </summary>
            noEvent = 0,

            /// <summary>
            /// The display spinner.
            /// </summary>
            displaySpinner = 1,

            /// <summary>
            /// The dismiss spinner.
            /// </summary>
            dismissSpinner = 2,

            /// <summary>
            /// The display toast.
            /// </summary>
            displayToast = 3,

            /// <summary>
            /// The display insurance spinner.
            /// </summary>
            displayInsuranceSpinner = 4,

            /// <summary>
            /// The dismiss insurance spinner.
            /// </summary>
            dismissInsuranceSpinner = 5
        }

        /// <summary>
        /// Gets or sets the progress event.
        /// </summary>
        /// <value>The progress event.</value>
        public ProgressEventEnum progressEvent { get; set; }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public float progress { get; set; }

        /// <summary>
        /// Gets or sets the legend.
        /// </summary>
        /// <value>The legend.</value>
        public string legend { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ProgressEvent"/> class.
        /// </summary>
        /// <param name="_progressEvent">Progress event.</param>
        /// <param name="_legend">Legend.</param>
        /// <param name="_progress">Progress.</param>
        public ProgressEvent(ProgressEventEnum _progressEvent, string _legend = "", float _progress = -1f)
        {
            progressEvent = _progressEvent;
            progress = _progress;
            legend = _legend;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ProgressEvent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ProgressEvent"/>.</returns>
        public override string ToString()
        {
            return $"[ProgressEvent: progressEvent={progressEvent}, legend={legend}]";
        }
    }
}
