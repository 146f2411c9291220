/*
 * Reports whether a lookup succeeded alongside two text fields, Dvla and Dvsa, each set through
 * SetField from BaseBindableObject; Success starts false and both strings start null until
 * assigned.
 */
using Newtonsoft.Json;

namespace GalveTor
{
    public class Sources : BaseBindableObject
    {

        private bool _Success;
        public bool Success
        {
            get { return _Success; }
            set { SetField(ref _Success, value); }
        }

        private string _Dvla;
        public string Dvla
        {
            get { return _Dvla; }
            set { SetField(ref _Dvla, value); }
        }

        private string _Dvsa;
        public string Dvsa
        {
            get { return _Dvsa; }
            set { SetField(ref _Dvsa, value); }
        }
    }
}
