/*
 * Holds one optional MOT date that Json.NET reads and writes under the key "MotDate"; null means
 * no date has been set.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class CalculatedMot : BaseBindableObject
    {

        private Nullable<DateTime> _MotDate;
        [JsonProperty(PropertyName = "MotDate")]
        public Nullable<DateTime> MotDate
        {
            get { return _MotDate; }
            set { SetField(ref _MotDate, value); }
        }

    }
}
