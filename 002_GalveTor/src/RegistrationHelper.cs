using System.Collections.Generic;
using System.Linq;

namespace GalveTor {
	public static class RegistrationHelper {
		public static bool IsValid(string registration) {
			return Constants.VALID_REGISTRATION_SYNTAX.IsMatch(registration);
		}

		/// <summary>
		/// Returns valid, distinct look-alikes other than the input; an empty input yields an empty
		/// list.
		/// </summary>
		public static List<RegistrationSuggestion> GetSuggestions(string registration) {
			List<RegistrationSuggestion> suggestions = new List<RegistrationSuggestion>();
			Dictionary<char, char> combinationReplacements = new Dictionary<char, char>();
			// Each character is swapped at most once and replacements are not rescanned, so '1'
			// becomes 'I' but never then 'L'.
			combinationReplacements['1'] = 'I';
			combinationReplacements['O'] = '0';
			combinationReplacements['I'] = 'L';
			combinationReplacements['8'] = 'B';
			combinationReplacements['0'] = 'O';
			combinationReplacements['B'] = '8';
			combinationReplacements['5'] = 'S';
			combinationReplacements['S'] = '5';
			foreach (string v in GetCombinationsForOriginalRegistrationAndReplacements(registration,
					combinationReplacements)) {
				suggestions.Add(new RegistrationSuggestion(v));
			}

			// Now substitute I for 1 to create yet more typos.
			combinationReplacements = new Dictionary<char, char>();
			combinationReplacements['I'] = '1';

			// ToList takes a snapshot because adding to the list during enumeration would throw;
			// each first-pass suggestion, the unchanged input included, is expanded again.
			foreach (RegistrationSuggestion suggestion in suggestions.ToList()) {
				foreach (string v in GetCombinationsForOriginalRegistrationAndReplacements(suggestion.SuggestedReg,
						combinationReplacements)) {
					suggestions.Add(new RegistrationSuggestion(v));
				}
			}

			// Sorting puts equal strings next to each other, so comparing with the last kept value
			// is enough to drop duplicates.
			suggestions = suggestions.OrderBy(arg => arg.SuggestedReg).ToList();
			string lastSuggestion = null;
			List<RegistrationSuggestion> filteredSuggestions = new List<RegistrationSuggestion>();
			foreach (RegistrationSuggestion suggestion in suggestions) {
				string v = suggestion.SuggestedReg;
				if (registration.Equals(v)) {
					// Exclude the original registration from the list of suggestions;
					continue;
				}
				if (lastSuggestion != null && lastSuggestion.Equals(v)) {
					// No point continuing, we've done this one already.
					continue;
				}
				if (!IsValid(v)) {
					// The suggested registration is not valid, we should not suggest it.
					continue;
				}

				filteredSuggestions.Add(suggestion);
				lastSuggestion = v;
			}
			suggestions.Clear();
			suggestions = null;

			return filteredSuggestions;
		}

		public static IEnumerable<string> GetCombinationsForOriginalRegistrationAndReplacements(string originalRegistration,
				Dictionary<char, char> combinationReplacements) {
			return Combinations(originalRegistration, combinationReplacements, 0, string.Empty);
		}

		private static IEnumerable<string> Combinations(string originalRegistration,
							Dictionary<char, char> combinationReplacements,
							int scanIndex, string currentRegVariant) {

			// Reaching the end emits the variant built so far; for "B0" the order is "B0", "BO",
			// "80", "8O", with the original first.
			if (scanIndex == originalRegistration.Length) {
				yield return currentRegVariant;
			} else {
				foreach (string s in Combinations(originalRegistration, combinationReplacements,
							scanIndex + 1, currentRegVariant + originalRegistration[scanIndex])) {
					yield return s;
				}

				// A mapped character adds a second branch, so k mapped characters give 2^k
				// variants.
				if (combinationReplacements.ContainsKey(originalRegistration[scanIndex])) {
					foreach (string s in Combinations(originalRegistration, combinationReplacements,
								scanIndex + 1, currentRegVariant +
								combinationReplacements[originalRegistration[scanIndex]])) {
						yield return s;
					}
				}
			}
		}
	}
}
