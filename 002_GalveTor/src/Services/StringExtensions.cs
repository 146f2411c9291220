using System;
using System.Text.RegularExpressions;
using Ninject.Activation;

namespace GalveTor.Services
{
  /// <summary>
  /// Allows us to invoke string extension methods
  /// </summary>
  public static class StringExtensions
  {
    /// <summary>
    /// Converts string from ExampleString to Example String
    /// </summary>
    /// <param name="str"></param>
    /// <returns>String with space between camelCased words</returns>
    public static string UpperCamelCaseToTitleCase(this string str)
    {
      return Regex.Replace(str, "((?<!^)([A-Z][a-z]|(?<=[a-z])[A-Z]))", " $1");
      // from https://stackoverflow.com/a/6556131
    }
  }
}
