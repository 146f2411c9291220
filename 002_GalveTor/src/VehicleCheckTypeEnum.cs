namespace GalveTor
{
    /// <summary>
    /// A purchasable report or premium product; VehicleCheckTypeEnumMethods maps it to store SKUs.
    /// </summary>
    public enum VehicleCheckTypeEnum
    {
        None,
        UNKNOWN,
        BASIC,
        BASIC_DISCOUNTED,
        ADVANCED,
        ADVANCED_DISCOUNTED,
        SALVAGE,
        SALVAGE_DISCOUNTED,
        DETAILED_VEHICLE_SPEC,
        DETAILED_VEHICLE_SPEC_DISCOUNTED,
        PREMIUM_SUB,
        LEGACY_PREMIUM,
        LIFETIME_PREMIUM
    }
}
