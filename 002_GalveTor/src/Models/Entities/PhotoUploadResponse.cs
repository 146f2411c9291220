/*
 * Holds a server's reply to a photo upload as an object that Newtonsoft.Json fills by the key
 * named in each JsonProperty attribute. Every setter passes its new value through the inherited
 * SetField. Success and ServiceMessage come from BaseServerResponse and appear beside these fields
 * in ToString.
 */
using System;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
    public class PhotoUploadResponse : BaseServerResponse
    {
        public PhotoUploadResponse()
            : base()
        {
        }

        private string _Id;

        [JsonProperty(PropertyName = "Id")]
        public string Id
        {
            get { return _Id; }
            set { SetField(ref _Id, value); }
        }

        private DateTime _DateCreated;

        /// <summary>
        /// NullValueHandling.Ignore makes the deserializer skip a JSON null here rather than fail
        /// to convert it to a non-nullable DateTime. The property then keeps default(DateTime),
        /// which is DateTime.MinValue.
        /// </summary>
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore, PropertyName = "DateCreated" )]
        public DateTime DateCreated
        {
            get { return _DateCreated; }
            set { SetField(ref _DateCreated, value); }
        }

        private DateTime _DateLastDownloaded;

        /// <summary>
        /// Nulls are handled the same way as for DateCreated, so a null in the reply leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty( NullValueHandling = NullValueHandling.Ignore, PropertyName = "DateLastDownloaded" )]
        public DateTime DateLastDownloaded
        {
            get { return _DateLastDownloaded; }
            set { SetField(ref _DateLastDownloaded, value); }
        }

        private long _Downloads;

        [JsonProperty(PropertyName = "Downloads")]
        public long Downloads
        {
            get { return _Downloads; }
            set { SetField(ref _Downloads, value); }
        }

        private long _Errors;

        [JsonProperty(PropertyName = "Errors")]
        public long Errors
        {
            get { return _Errors; }
            set { SetField(ref _Errors, value); }
        }

        private string _Owner;

        [JsonProperty(PropertyName = "Owner")]
        public string Owner
        {
            get { return _Owner; }
            set { SetField(ref _Owner, value); }
        }

        private bool _Missing;

        [JsonProperty(PropertyName = "Missing")]
        public bool Missing
        {
            get { return _Missing; }
            set { SetField(ref _Missing, value); }
        }

        public override string ToString()
        {
            // The string is built by interpolation, so both DateTime values use the current
            // culture's default format.
            return $"[PhotoUploadResponse: Success={Success}, ServiceMessage={ServiceMessage}, Id={Id}, DateCreated={DateCreated}, DateLastDownloaded={DateLastDownloaded}, Downloads={Downloads}, Errors={Errors}, Owner={Owner}]";
        }
    }
}
