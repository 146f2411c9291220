namespace GalveTor
{
    public class ToggleVehicleInGarageEvent
    {

        /// <summary>
        /// Gets the vdm.
        /// </summary>
        /// <value>The vdm.</value>
        public VelmeVikModel Vdm { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GalveTor.ToggleVehicleInGarageEvent"/> is in garage.
        /// </summary>
        /// <value><c>true</c> if is in garage; otherwise, <c>false</c>.</value>
        public bool IsInGarage { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ToggleVehicleInGarageEvent"/> class.
        /// </summary>
        /// <param name="vdm">Vdm.</param>
        /// <param name="_isInGarage">If set to <c>true</c> is in garage.</param>
        public ToggleVehicleInGarageEvent(VelmeVikModel vdm, bool _isInGarage)
        {
            Vdm = vdm;
            IsInGarage = _isInGarage;
        }

    }
}
