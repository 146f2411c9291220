/*
 * Wraps the server's reply to a plate-recognition request. It keeps the fields of the base
 * response and adds the engine's reads, which are parsed into AnprEntry objects from the JSON key
 * "list".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
    /// <summary>
    /// trace api response properties to be used everywhere
    /// </summary>
    public class AnprResponse : BaseServerResponse
    {
        /// <summary>
        /// Stays null when the reply has no "list" key. It can also be an empty list when the
        /// engine found nothing.
        /// </summary>
        private List<AnprEntry> _allResults;

        [JsonProperty(PropertyName = "list")]
        public List<AnprEntry> List
        {
            get { return _allResults; }
            set { SetField(ref _allResults, value); }
        }

        public override string ToString()
        {
            return $"[AnprResponse: Success={Success}, ServiceMessage={ServiceMessage}, List{List}";
        }
    }
}
