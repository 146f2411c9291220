/*
 * Extension methods translate a vehicle check type between its forms: whether it is discounted,
 * its undiscounted base type, a display name, a web service level string and an app store SKU,
 * plus the reverse step from SKU string back to the type. Each method is a single switch with no
 * shared state. Values that are not listed fall to a default of "Unknown", "UNKNOWN" or
 * VehicleCheckTypeEnum.UNKNOWN.
 */
using GalveTor.Services;

namespace GalveTor
{
    public static class VehicleCheckTypeEnumMethods
    {
        /// <summary>
        /// True only for the four *_DISCOUNTED members; base check types, the premium tiers and
        /// UNKNOWN return false.
        /// </summary>
        public static bool IsDiscounted(this VehicleCheckTypeEnum vehicleCheckTypeEnum)
        {
            switch (vehicleCheckTypeEnum)
            {
                case VehicleCheckTypeEnum.BASIC_DISCOUNTED:
                case VehicleCheckTypeEnum.ADVANCED_DISCOUNTED:
                case VehicleCheckTypeEnum.SALVAGE_DISCOUNTED:
                case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED:
					return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps each discounted member to its base counterpart, for example ADVANCED_DISCOUNTED
        /// gives ADVANCED. Every other value, including premium tiers, is returned unchanged, so a
        /// second call makes no further change.
        /// </summary>
        public static VehicleCheckTypeEnum RemoveDiscount(this VehicleCheckTypeEnum vehicleCheckTypeEnum)
        {
			switch (vehicleCheckTypeEnum)
			{
				case VehicleCheckTypeEnum.BASIC_DISCOUNTED:
					return VehicleCheckTypeEnum.BASIC;
				case VehicleCheckTypeEnum.ADVANCED_DISCOUNTED:
					return VehicleCheckTypeEnum.ADVANCED;
				case VehicleCheckTypeEnum.SALVAGE_DISCOUNTED:
					return VehicleCheckTypeEnum.SALVAGE;
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED:
					return VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC;
				default:
					return vehicleCheckTypeEnum;
			}
        }

		/// <summary>
		/// A discounted type and its base share one label, so the display name does not show a
		/// discount; use IsDiscounted when that matters.
		/// </summary>
		public static string GetFriendlyDisplayName(this VehicleCheckTypeEnum vehicleCheckTypeEnum)
		{
			switch (vehicleCheckTypeEnum)
			{
				case VehicleCheckTypeEnum.BASIC:
				case VehicleCheckTypeEnum.BASIC_DISCOUNTED:
					return "Basic";
				case VehicleCheckTypeEnum.ADVANCED:
				case VehicleCheckTypeEnum.ADVANCED_DISCOUNTED:
					return "Advanced";
				case VehicleCheckTypeEnum.SALVAGE:
				case VehicleCheckTypeEnum.SALVAGE_DISCOUNTED:
					return "Salvage";
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC:
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED:
					return "Detailed Vehicle Spec";
				case VehicleCheckTypeEnum.PREMIUM_SUB:
					return "Premium Subscription";
				case VehicleCheckTypeEnum.LEGACY_PREMIUM:
					return "Legacy Premium";
				case VehicleCheckTypeEnum.LIFETIME_PREMIUM:
					return "Lifetime Premium";
				default:
					return "Unknown";
			}
        }

		public static string ConvertToWebServiceLevelParameter(this VehicleCheckTypeEnum vehicleCheckTypeEnum)
		{
			switch (vehicleCheckTypeEnum)
			{
				case VehicleCheckTypeEnum.BASIC:
					return "BASIC";
				case VehicleCheckTypeEnum.BASIC_DISCOUNTED:
					return "BASIC_DISCOUNTED";
				case VehicleCheckTypeEnum.ADVANCED:
					return "ADVANCED";
				case VehicleCheckTypeEnum.ADVANCED_DISCOUNTED:
					return "ADVANCED_DISCOUNTED";
				case VehicleCheckTypeEnum.SALVAGE:
					return "SALVAGE";
				case VehicleCheckTypeEnum.SALVAGE_DISCOUNTED:
					return "SALVAGE_DISCOUNTED";
				// The level strings mostly repeat the member name, but this pair drops the inner
				// underscores while keeping the _DISCOUNTED suffix.
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC:
					return "DETAILEDVEHICLESPEC";
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED:
					return "DETAILEDVEHICLESPEC_DISCOUNTED";
				// Premium tiers have no level string and fall through to UNKNOWN.
				default:
					return "UNKNOWN";
			}
		}

		/// <summary>
		/// Base types use a long SKU and discounted types a short dotted one. These strings must
		/// match ConvertAppStoreSkuToVehicleCheckTypeEnum so that a SKU converts back to the same
		/// type.
		/// </summary>
		public static string ConvertToAppStoreSku(this VehicleCheckTypeEnum vehicleCheckTypeEnum)
		{
			switch (vehicleCheckTypeEnum)
			{
				case VehicleCheckTypeEnum.BASIC:
					return ("com.getgalvetor.galvetor.basicvehiclecheck");
				case VehicleCheckTypeEnum.BASIC_DISCOUNTED:
					return ("basicvehiclecheck.discounted");
				case VehicleCheckTypeEnum.ADVANCED:
					return ("com.getgalvetor.galvetor.advancedvehiclecheck");
				case VehicleCheckTypeEnum.ADVANCED_DISCOUNTED:
					return ("advancedvehiclecheck.discounted");
				case VehicleCheckTypeEnum.SALVAGE:
					return ("com.getgalvetor.galvetor.salvagevehiclecheck");
				case VehicleCheckTypeEnum.SALVAGE_DISCOUNTED:
					return ("salvagevehiclecheck.discounted");
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC:
					return ("com.getgalvetor.galvetor.detailedvehiclespec");
				case VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED:
					return ("detailedvehiclespec.discounted");
				// Premium tiers get no SKU here, although the reverse method accepts premium SKUs,
				// so they convert only from SKU to type.
				default:
					return "UNKNOWN";
			}
		}

        /// <summary>
        /// Matching is exact and case-sensitive; a null string matches no case and reaches the
        /// default.
        /// </summary>
        public static VehicleCheckTypeEnum ConvertAppStoreSkuToVehicleCheckTypeEnum(this string vehicleCheckAppStoreSku)
        {
            switch (vehicleCheckAppStoreSku)
            {
				case "com.getgalvetor.galvetor.basicvehiclecheck":
					return VehicleCheckTypeEnum.BASIC;
				case "basicvehiclecheck.discounted":
					return VehicleCheckTypeEnum.BASIC_DISCOUNTED;
				case "com.getgalvetor.galvetor.advancedvehiclecheck":
					return VehicleCheckTypeEnum.ADVANCED;
				case "advancedvehiclecheck.discounted":
					return VehicleCheckTypeEnum.ADVANCED_DISCOUNTED;
				case "com.getgalvetor.galvetor.salvagevehiclecheck":
					return VehicleCheckTypeEnum.SALVAGE;
				case "salvagevehiclecheck.discounted":
					return VehicleCheckTypeEnum.SALVAGE_DISCOUNTED;
				case "com.getgalvetor.galvetor.detailedvehiclespec":
					return VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC;
				case "detailedvehiclespec.discounted":
					return VehicleCheckTypeEnum.DETAILED_VEHICLE_SPEC_DISCOUNTED;
				case "premium.yearly":
					return VehicleCheckTypeEnum.PREMIUM_SUB;
				case "com.getgalvetor.galvetor.premium":
					return VehicleCheckTypeEnum.LEGACY_PREMIUM;
				case "premium.lifetime":
					return VehicleCheckTypeEnum.LIFETIME_PREMIUM;
				default:
					// An unrecognised SKU, including the "UNKNOWN" string the forward methods
					// return, is logged under the enum type rather than thrown.
					Logger.Log(typeof(VehicleCheckTypeEnum),
						"Unexpected SKU:" + vehicleCheckAppStoreSku + " resolving to UNKNOWN");
					return VehicleCheckTypeEnum.UNKNOWN;
            }
        }

		/// <summary>
		/// For example "premium.lifetime" parses to LIFETIME_PREMIUM and displays as "Lifetime
		/// Premium", while an unrecognised SKU is logged and displays as "Unknown".
		/// </summary>
		public static string GetFriendlyDisplayName(this string sku)
		{
            return GetFriendlyDisplayName(ConvertAppStoreSkuToVehicleCheckTypeEnum(sku));
		}
    }
}
