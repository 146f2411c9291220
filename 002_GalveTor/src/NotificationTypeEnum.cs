namespace GalveTor
{
    /// <summary>
    /// Kind of a local or push notification. The numbers travel in push payloads
    /// (Constants.NOTIFICATION_KEY_TYPE); the "dvsa-mot-update" push uses 400 (pass) and 401 (fail).
    /// </summary>
    public enum NotificationTypeEnum
    {
        NotSet = 0,
        SmartBanner = 1,
        DeepLink = 2,
        MotDue = 3,
        MotDueSoon = 4,
        MotDueSooner = 5,
        MotDueToday = 6,
        ServiceDueMiles = 7,
        ServiceDueDate = 8,
        CoDoesDue = 9,
        ReminderMotFailure = 10,
        RoadTaxDue = 11,
        InsuranceDue = 12,
        // Every scheduled reminder's tap reaches ReminderPopup (NotificationHelper's ReminderPopup case group), which reads ReminderFor* types.
        ReminderForMot = MotDue,
        ReminderForTax = RoadTaxDue,
        ReminderForInsurance = InsuranceDue,
        ReminderForBreakdown = 103,
        ReminderForService = ServiceDueDate,
        ReminderForCambelt = 105,
        ReminderForWarranty = 106,
        ReminderForCustom = 107,
        ReminderForCustom1 = 108,
        ReminderForCustom2 = 109,
        ReminderForCustom3 = 110,
        ReminderForCustom4 = 111,
        ReminderForCustom5 = 112,
        ReminderForCustom6 = 113,
        ReminderForCustom7 = 114,
        ReminderForCustom8 = 115,
        DvsaVehicleUpdatedPass = 400,
        DvsaVehicleUpdatedFail = 401
    }
}
