/*
 * Models the common part of a server reply as a bindable object, with a success flag and a service
 * message read from JSON; both setters store their value through the inherited SetField, passing
 * the property's name.
 */
using Newtonsoft.Json;

namespace GalveTor.Base {
  public class BaseServerResponse : BaseBindableObject {
    #region field

    bool _Success;
    string _ServiceMessage;

    #endregion

    #region property

    /// <summary>
    /// The explicit names fix the JSON keys, so renaming the C# property does not change which key
    /// is read or written.
    /// </summary>
    [JsonProperty(PropertyName = "Success")]
    public bool Success {
      get { return _Success; }
      set {
        SetField(ref _Success, value, "Success");
      }
    }

    [JsonProperty(PropertyName = "ServiceMessage")]
    public string ServiceMessage {
      get { return _ServiceMessage; }
      set {
        SetField(ref _ServiceMessage, value, "ServiceMessage");
      }
    }
    #endregion

    #region
    public BaseServerResponse() {

    }
    #endregion

  }
}
