// Stands in for Syncfusion.DataSource.Extensions: reads a property path (e.g. "PVD.Nickname") from an item;
// the charts use it for their X/Y binding paths.
using System.Reflection;

namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensions
    {
        public static object GetPropertyValue(this object item, string propertyPath)
        {
            if (item == null || string.IsNullOrEmpty(propertyPath))
                return item;
            object value = item;
            foreach (var name in propertyPath.Split('.'))
            {
                if (value == null)
                    return null;
                var property = value.GetType().GetRuntimeProperty(name);
                if (property == null)
                    return null;
                value = property.GetValue(value);
            }
            return value;
        }
    }
}
