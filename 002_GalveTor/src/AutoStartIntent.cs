/*
 * Describes one auto-start target as a brand paired with a package, a component and optional
 * instructions, each mapped to a JSON key of the same name.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class AutoStartIntent : BaseBindableObject
    {
        /// <summary>
        /// Every string starts empty, so a partly filled entry exposes no null fields unless null
        /// is assigned.
        /// </summary>
        private string _Brand = "";
        private string _Package = "";
        private string _Component = "";
        private string _Instructions = "";

        /// <summary>
        /// A public parameterless constructor, which Newtonsoft can use to build entries while
        /// reading AutoStartIntents.
        /// </summary>
        public AutoStartIntent() { }

        /// <summary>
        /// Assigns through the properties so SetField runs for each value; instructions defaults to
        /// an empty string, the same value as the field initializer.
        /// </summary>
        public AutoStartIntent(string brand, string package, string component, string instructions = "")
        {
            Brand = brand;
            Package = package;
            Component = component;
            Instructions = instructions;
        }

        [JsonProperty(PropertyName = "Brand")]
        public string Brand
        {
            get { return _Brand; }
            set { SetField(ref _Brand, value); }
        }

        [JsonProperty(PropertyName = "Package")]
        public string Package
        {
            get { return _Package; }
            set { SetField(ref _Package, value); }
        }

        [JsonProperty(PropertyName = "Component")]
        public string Component
        {
            get { return _Component; }
            set { SetField(ref _Component, value); }
        }

        [JsonProperty(PropertyName = "Instructions")]
        public string Instructions
        {
            get { return _Instructions; }
            set { SetField(ref _Instructions, value); }
        }
    }
}
