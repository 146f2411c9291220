/*
 * Assembles an application key by concatenating fixed string parts in a chosen order, using the
 * static JumbleKey.
 */
namespace GalveTor {
	public class KeyFactory {
		public KeyFactory() {
		}

		public string GetGalveTorAppKey() {
			return JumbleKey(new string[] {
				"APP_KEY_PART_1",
				"APP_KEY_PART_2",
				"APP_KEY_PART_3",
				"APP_KEY_PART_4",
				"APP_KEY_PART_5",
				"APP_KEY_PART_6"
			},
			new int[] { 3, 4, 1, 0, 2, 5 });
		}

		public static string JumbleKey(string[] element,
			   int[] segment) {
			string key = string.Empty;

			// Parts are appended in the order segment lists, not the order element holds them.
			foreach (int x in segment) {
				key += element[x];
			}
			return key;
		}
	}
}
