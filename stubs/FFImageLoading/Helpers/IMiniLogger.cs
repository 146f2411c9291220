// Stands in for FFImageLoading.Helpers.IMiniLogger (GalveTor's CustomFFImageLogger implements it).
using System;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);

        void Error(string errorMessage);

        void Error(string errorMessage, Exception ex);
    }
}
