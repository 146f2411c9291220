/*
 * Gives access to Android resource ids. Each static constructor calls
 * ResourceIdManager.UpdateIdValues, so the ids are updated before Resource or its nested Attribute
 * class is first used.
 */
#pragma warning disable 1591

namespace Calrira {
	
	
	/// <summary>Helpers for accessing Resources.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// The private constructor stops instances from being created; Attribute is reached
			/// only through static members.
			/// </summary>
			private Attribute() {
			}
		}
	}
}
#pragma warning restore 1591
