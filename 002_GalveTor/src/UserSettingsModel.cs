/*
 * Holds a user's garage display and behaviour settings, with nested enums for sort order and view
 * style. The field initializers and SetDefaultSettings differ on one value: GarageAutoBackup is
 * false on a new instance, but SetDefaultSettings sets it to true.
 */
namespace GalveTor
{
    public class UserSettingsModel : BaseBindableObject
    {
        /// <summary>
        /// Members take implicit values from their position, with NO_SORT as 0, so inserting a
        /// member in the middle renumbers every member after it.
        /// </summary>
        public enum GarageSortEnum
        {
            NO_SORT,
            REGISTRATION_A_Z,
            NICKNAME_A_Z,
            MAKE_A_Z,
            YEAR_OLDEST_FIRST,
            YEAR_YOUNGEST_FIRST,
            REMINDERS_DUE,
            MOT_DUE,
            SORN_FIRST,
            MOT_EXPIRED_FIRST
        }

        public enum GarageViewEnum
        {
            Compact,
            Expanded
        }

        private GarageViewEnum _GarageView = GarageViewEnum.Expanded;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value, NO_SORT.
        /// </summary>
        private GarageSortEnum _GarageSort;
        private bool _AutoUpdate = true;
        private bool _AutoSetReminders = true;
        private bool _DisplayGarageSearch;
        private bool _GarageAutoBackup;

        public GarageViewEnum GarageView
        {
            get { return _GarageView; }
            set { SetField(ref _GarageView, value); }
        }

        public GarageSortEnum GarageSort
        {
            get { return _GarageSort; }
            set { SetField(ref _GarageSort, value); }
        }

        public bool AutoUpdate
        {
            get { return _AutoUpdate; }
            set { SetField(ref _AutoUpdate, value); }
        }

        public bool AutoSetReminders
        {
            get { return _AutoSetReminders; }
            set { SetField(ref _AutoSetReminders, value); }
        }

        public bool DisplayGarageSearch
        {
            get { return _DisplayGarageSearch; }
            set { SetField(ref _DisplayGarageSearch, value); }
        }

        public bool GarageAutoBackup
        {
            get { return _GarageAutoBackup; }
            set { SetField(ref _GarageAutoBackup, value); }
        }

        /// <summary>
        /// Resets every setting through its property setter so SetField runs for each one;
        /// afterwards GarageAutoBackup is true, even on an instance that started with false.
        /// </summary>
        public void SetDefaultSettings()
        {
            GarageView = GarageViewEnum.Expanded;
            GarageSort = GarageSortEnum.NO_SORT;
            AutoUpdate = true;
            AutoSetReminders = true;
            DisplayGarageSearch = false;
            GarageAutoBackup = true;
        }
    }
}
