/*
 * Builds the archive list from the vehicles in the shared Settingsveh.VehicleList whose STATUS is
 * "Archive", and configures the list according to the stored Settingsveh.SortType. The Active
 * setting enables hold-to-drag and swiping with the drag item template and adds no grouping. Each
 * of the other handled settings adds a group descriptor whose key selector maps a record to a
 * group label, then assigns the group header template. After the switch, the count of the filtered
 * records becomes the footer text.
 */
using AppCenterAnalyticsHelper;
using Plugin.CrossShovePlugin.InputLayer;
using Plugin.CrossShovePlugin.ProcessLayer;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using GalveTor.DataAccessObjects;
using GalveTor.VehiclesDataModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Helpers;
using GalveTor.ViewModels.Sort;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivePage : BaseContentPage
    {
        public ArchivePage()
        {
            // Must run before the switch, because ArchiveList, DragTemplate and
            // GroupHeaderTemplate are used below.
            InitializeComponent();

            SortTypes sorttype = Settingsveh.SortType;
            switch (sorttype)
            {
                case SortTypes.Active:
                    {
                        // Only this branch switches to the drag template and turns on hold-to-drag
                        // and swiping; the grouped branches keep the list's existing item
                        // template.
                        ArchiveList.DragStartMode = DragStartMode.OnHold;
                        ArchiveList.AllowSwiping = true;
                        ArchiveList.ItemTemplate = this.DragTemplate;

                        // The string comparison is exact and case-sensitive. The
                        // ObservableCollection is filled with a copy of the matching items at this
                        // moment, so vehicles added to Settingsveh.VehicleList later are not in
                        // it.
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(record => record.STATUS == "Archive"));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
                case SortTypes.Year:
                    {
                        // Year grouping uses VehicleModel as the key when Int32.TryParse accepts
                        // it. For example, "2015" groups under "2015", while "Golf" or null falls
                        // under "Unknown year". The raw string is returned, so " 2015" and "2015"
                        // would form separate groups even though both parse.
                        ArchiveList.DataSource.GroupDescriptors.Add(new GroupDescriptor
                        {
                            KeySelector = (object obj1) =>
                            {
                                var model1 = obj1 as VelmeVikModel;
                                // Debug.WriteLine is compiled only into builds with DEBUG defined,
                                // so release builds skip this trace.
                                Debug.WriteLine(model1.VehicleName);

                                if (model1.VehicleModel != null)
                                {
                                    if (Int32.TryParse(model1.VehicleModel, out _))
                                    {
                                        return model1.VehicleModel;
                                    }
                                    else
                                    {
                                        return "Unknown year";
                                    }
                                }
                                else
                                {
                                    return "Unknown year";
                                }
                            }
                        });
                        ArchiveList.GroupHeaderTemplate = this.GroupHeaderTemplate;
                        ArchiveList.HeaderSize = 24;
                        Func<VelmeVikModel, bool> func = i => i.STATUS == "Archive";
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(func));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
                case SortTypes.Depart:
                    {
                        ArchiveList.DataSource.GroupDescriptors.Add(new GroupDescriptor
                        {
                            KeySelector = (object obj1) =>
                            {
                                var model1 = obj1 as VelmeVikModel;
                                // A DepartmentID of 0 counts as no department. Any other ID takes
                                // the title of the first matching entry in DepartmentList. If
                                // there is no match, for example ID 7 with no such department, the
                                // record also goes under "Unknown department".
                                if (model1.DepartmentID == 0)
                                {
                                    return "Unknown department";
                                }
                                else
                                {
                                    var info = Settingsveh.DepartmentList.Where(i => i.Id == model1.DepartmentID).FirstOrDefault();
                                    return info?.DepartmentTitle ?? "Unknown department";
                                }
                            }
                        });
                        ArchiveList.GroupHeaderTemplate = this.GroupHeaderTemplate;
                        ArchiveList.HeaderSize = 24;
                        Func<VelmeVikModel, bool> func = i => i.STATUS == "Archive";
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(func));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
                case SortTypes.Brand:
                    {
                        ArchiveList.DataSource.GroupDescriptors.Add(new GroupDescriptor
                        {
                            KeySelector = (object obj1) =>
                            {
                                var model1 = obj1 as VelmeVikModel;
                                // The brand key is VehicleName exactly as stored, so every
                                // distinct spelling becomes its own group.
                                return model1.VehicleName;
                            }
                        });
                        ArchiveList.GroupHeaderTemplate = this.GroupHeaderTemplate;
                        ArchiveList.HeaderSize = 24;
                        Func<VelmeVikModel, bool> func = i => i.STATUS == "Archive";
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(func));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
                case SortTypes.Type:
                    {
                        ArchiveList.DataSource.GroupDescriptors.Add(new GroupDescriptor
                        {
                            KeySelector = (object obj1) =>
                            {
                                var model1 = obj1 as VelmeVikModel;
                                if (model1.VehicleType == null)
                                {
                                    return "Unknown type";
                                }
                                else
                                {
                                    // VehicleType is turned into text before parsing, so both 3
                                    // and "3" give typeId 3 and the title of the first TypeList
                                    // entry with that TypeID. A non-numeric value, or an ID with
                                    // no entry, ends in "Unknown type".
                                    var info = Int32.TryParse(Convert.ToString(model1.VehicleType), out int typeId) ? Settingsveh.TypeList.Where(i => i.TypeID == typeId).FirstOrDefault() : null;
                                    return info?.TypeTitle ?? "Unknown type";
                                }
                            }
                        });

                        ArchiveList.GroupHeaderTemplate = this.GroupHeaderTemplate;
                        ArchiveList.HeaderSize = 24;
                        Func<VelmeVikModel, bool> func = i => i.STATUS == "Archive";
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(func));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
                case SortTypes.Name:
                    {
                        ArchiveList.DataSource.GroupDescriptors.Add(new GroupDescriptor
                        {
                            KeySelector = (object obj1) =>
                            {
                                var model1 = obj1 as VelmeVikModel;
                                // Int32.TryParse returns false for null, so a null model skips the
                                // numeric branch and lands on NoModelNameOrderedGroupOther. A
                                // purely numeric model becomes its own group, as in Year sorting.
                                string str1 = model1.VehicleModel;
                                if (Int32.TryParse(str1, out _))
                                {
                                    return model1.VehicleModel;
                                }
                                else
                                {
                                    // Any exception from GetModelNameOrderedGroup is logged
                                    // through AppCenterHelper, and the record then falls through
                                    // to the same "other" group as an empty model name.
                                    try
                                    {
                                        return (!string.IsNullOrEmpty(model1.VehicleModel))
                                            ? OrderedGroup.GetModelNameOrderedGroup(model1.VehicleModel)
                                            : OrderedGroup.NoModelNameOrderedGroupOther;
                                    }
                                    catch (Exception e) { AppCenterHelper.LogHandledException(e); }

                                    return OrderedGroup.NoModelNameOrderedGroupOther;
                                }
                            }
                        });
                        ArchiveList.GroupHeaderTemplate = this.GroupHeaderTemplate;
                        ArchiveList.HeaderSize = 24;
                        Func<VelmeVikModel, bool> func = i => i.STATUS == "Archive";
                        records = new ObservableCollection<object>(Settingsveh.VehicleList.Where(func));
                        ArchiveList.ItemsSource = records;

                        break;
                    }
            }

            // Runs once, when the page is built. For example, 12 archived vehicles give the footer
            // "12".
            archiveFooter = records.Count.ToString();
        }
    }
}
