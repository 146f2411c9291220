/*
 * Bindable item for one suggested registration, with an attached model and a display flag; each
 * setter goes through the base class SetField with its property name.
 */
using System;

namespace GalveTor {
	public class RegistrationSuggestion : BaseBindableObject {
		private string _SuggestedReg;
		private VelmeVikModel _Vdm;
		private bool _DisplayMotAndTax;

		public string SuggestedReg {
			get { return _SuggestedReg; }
			set { SetField(ref _SuggestedReg, value, "SuggestedReg"); }
		}

		public VelmeVikModel Vdm {
			get { return _Vdm; }
			set { SetField(ref _Vdm, value, "Vdm"); }
		}

		public bool DisplayMotAndTax {
			get { return _DisplayMotAndTax; }
			set { SetField(ref _DisplayMotAndTax, value, "DisplayMotAndTax"); }
		}

		public RegistrationSuggestion(string suggestedReg) {
			SuggestedReg = suggestedReg;
		}

		/// <summary>
		/// Equality and hash use only SuggestedReg, compared ordinally, so Vdm and DisplayMotAndTax
		/// are ignored.
		/// </summary>
		public override bool Equals(object obj) {
			RegistrationSuggestion other = obj as RegistrationSuggestion;
			return other != null && SuggestedReg.Equals(other.SuggestedReg);
		}

		public override int GetHashCode() {
			return SuggestedReg.GetHashCode();
		}
	}
}
