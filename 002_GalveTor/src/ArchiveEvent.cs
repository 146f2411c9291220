using System;

namespace GalveTor
{
    /// <summary>
    /// Archive event.
    /// </summary>
    public class ArchiveEvent
    {
        /// <summary>
        /// The archived vehicles list.
        /// </summary>
        public RangeObservableCollection<VelmeVikModel> archivedVehiclesList;

        /// <summary>
        /// The archiving.
        /// </summary>
        public readonly bool archiving;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ArchiveEvent"/> class.
        /// </summary>
        /// <param name="archiving">If set to <c>true</c> archiving.</param>
        /// <param name="archivedVehiclesList">Archived vehicles list.</param>
        public ArchiveEvent(bool archiving, RangeObservableCollection<VelmeVikModel> archivedVehiclesList = null)
        {
            this.archiving = archiving;
            this.archivedVehiclesList = archivedVehiclesList;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ArchiveEvent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ArchiveEvent"/>.</returns>
        public override string ToString()
        {
            return $"[ArchiveEvent: archiving={archiving}]";
        }
    }
}
