namespace GalveTor
{
    /// <summary>
    /// View vehicle details event.
    /// </summary>
    public class ViewVehicleDetailsEvent
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object data { get; set; }

        /// <summary>
        /// Gets or sets the vehicle data model.
        /// </summary>
        /// <value>The vehicle data model.</value>
        public VelmeVikModel VelmeVikModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ViewVehicleDetailsEvent"/> class.
        /// </summary>
        /// <param name="velmeVikModel">Vehicle data model.</param>
        /// <param name="_data">Data.</param>
        public ViewVehicleDetailsEvent(VelmeVikModel velmeVikModel, object _data = null)
        {
            data = _data;
            VelmeVikModel = velmeVikModel;
        }
    }
}
