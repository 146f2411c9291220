/*
 * Adapts the IAnalytics interface by forwarding each event unchanged to
 * AnalyticsManager.RegisterEvent.
 */
using System.Collections.Generic;
using Calrira;
using GalveTor.Services;

namespace GalveTor.Services
{
    public class CalriraAnalyticsAdaptor : IAnalytics
    {
        public CalriraAnalyticsAdaptor()
        {
        }

        public void RegisterEvent(object source, string eventName, Dictionary<string, string> dictionary)
        {
            AnalyticsManager.RegisterEvent(source, eventName, dictionary);
        }
    }
}
