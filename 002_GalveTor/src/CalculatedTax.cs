/*
 * Holds one optional tax date that Json.NET reads and writes under the key "TaxDate"; null means
 * no date has been set.
 */
using Newtonsoft.Json;
using System;

namespace GalveTor
{
    public class CalculatedTax : BaseBindableObject
    {

        private Nullable<DateTime> _TaxDate;
        [JsonProperty(PropertyName = "TaxDate")]
        public Nullable<DateTime> TaxDate
        {
            get { return _TaxDate; }
            set { SetField(ref _TaxDate, value); }
        }

    }
}
