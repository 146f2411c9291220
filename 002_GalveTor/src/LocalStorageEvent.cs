using System;

namespace GalveTor
{
    public class LocalStorageEvent
    {
        private String _StorageKeyThatChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.LocalStorageEvent"/> class.
        /// </summary>
        /// <param name="StorageKeyThatChanged">Storage key that changed.</param>
        public LocalStorageEvent(string StorageKeyThatChanged)
        {
            this.StorageKeyThatChanged = StorageKeyThatChanged;
        }

        /// <summary>
        /// Gets or sets the storage key that changed.
        /// </summary>
        /// <value>The storage key that changed.</value>
        public String StorageKeyThatChanged
        {
            get { return _StorageKeyThatChanged; }
            set { _StorageKeyThatChanged = value; }
        }

    }
}
