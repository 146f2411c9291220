/*
 * Holds one plate read from the recognition engine: the registration text and a confidence score.
 * Both are read from the lowercase JSON keys "vrm" and "confidence", and both are stored through
 * SetField from the base class.
 */
using System;
using Newtonsoft.Json;
using GalveTor.Base;

namespace GalveTor.Models.Entities
{
    /// <summary>
    /// anpr engine entry
    /// </summary>
    public class AnprEntry : BaseBindableObject
    {
        private string _Vrm;
        private double _Confidence;

        [JsonProperty(PropertyName = "vrm")]
        public string Vrm
        {
            get { return _Vrm; }
            set { SetField(ref _Vrm, value); }
        }

        [JsonProperty(PropertyName = "confidence")]
        public double Confidence
        {
            get { return _Confidence; }
            set { SetField(ref _Confidence, value); }
        }

        public override string ToString()
        {
            // Gives text such as "Vrm=AB12CDE, Confidence=0.93". The number is formatted with the
            // current culture.
            return String.Format($"Vrm={Vrm}, Confidence={Confidence}");
        }
    }
}
