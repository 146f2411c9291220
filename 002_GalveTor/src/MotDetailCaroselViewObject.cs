/*
 * Builds a bindable model for one MOT test result, turning the raw failure and advisory strings of
 * a MotData into row objects with severity flags and counting dangerous, major and minor items.
 * The constructor sets the header values first, then InitFailAndAdvisoryData walks
 * ReasonsForFailure and AdvisoryNoticeItems once, filling Failures, Advisories, the three counters
 * and the AllFailures and AllAdvisories text. The Display and Has getters derive their values from
 * those counters or from MotData, so a value passed to their setters is stored but never read
 * back. MotFailureAdvisoryObject carries the text and flags of a single row.
 */
using System;

using Xamarin.Forms;

namespace GalveTor
{
    public class MotDetailCaroselViewObject: BaseBindableObject
    {
        /// <summary>
        /// Stays null when there are no failures; otherwise a two-newline heading followed by one
        /// bullet line per failure, with any severity marker kept.
        /// </summary>
        public string AllFailures;
        /// <summary>
        /// Built like AllFailures from the advisory items, and likewise null when there are none.
        /// </summary>
        public string AllAdvisories;

        public RangeObservableCollection<MotFailureAdvisoryObject> Failures
        {
            get { return _Failures; }
            set { SetField(ref _Failures, value); }
        }

        public RangeObservableCollection<MotFailureAdvisoryObject> Advisories
        {
            get { return _Advisories; }
            set { SetField(ref _Advisories, value); }
        }

        /// <summary>
        /// Created here so InitFailAndAdvisoryData can call Add without a null check, since field
        /// initializers run before the constructor body.
        /// </summary>
        private RangeObservableCollection<MotFailureAdvisoryObject> _Failures = new RangeObservableCollection<MotFailureAdvisoryObject>();
        private RangeObservableCollection<MotFailureAdvisoryObject> _Advisories = new RangeObservableCollection<MotFailureAdvisoryObject>();

        private bool _IsHGV;
        /// <summary>
        /// Only a default: the constructor always overwrites it with the value it is given.
        /// </summary>
        private string _OdometerDifference = "N/A";
        private MotData _MotData;
        /// <summary>
        /// A colour rather than a flag: the constructor sets red for a discrepancy and black
        /// otherwise.
        /// </summary>
        private Color _IsMileageDiscrepancy = Color.Black;
        private bool _IsFirstMOT;
        private int _DangerousCount;
        private int _MajorCount;
        private int _MinorCount;
        private bool _DisplayDangerous;
        private bool _DisplayMajor;
        private bool _DisplayMinor;
        private bool _DisplayDefectSummary;
        private bool _DisplayCopyButton;

        public MotDetailCaroselViewObject(MotData motData, string odometerDifference, bool mileageDiscrepancy, bool isFirstMOT, bool isHGV)
        {
            // True only when both arguments are false: (false, false) gives true, while (true,
            // false) or (false, true) gives false.
            IsFirstMOT = (isFirstMOT == false && isHGV == false);
            IsMileageDiscrepancy = mileageDiscrepancy ? Color.Red : Color.Black;
            OdometerDifference = odometerDifference;
            // Must be assigned before InitFailAndAdvisoryData runs, because that method and the
            // Has getters read MotData directly.
            MotData = motData;
            IsHGV = isHGV;
            InitFailAndAdvisoryData();
        }

        public bool IsHGV
        {
            get { return _IsHGV; }
            set { SetField(ref _IsHGV, value); }
        }

        public MotData MotData
        {
            get { return _MotData; }
            set { SetField(ref _MotData, value); }
        }

        public string OdometerDifference
        {
            get { return _OdometerDifference; }
            set { SetField(ref _OdometerDifference, value); }
        }

        public Color IsMileageDiscrepancy
        {
            get { return _IsMileageDiscrepancy; }
            set { SetField(ref _IsMileageDiscrepancy, value); }
        }

        public bool IsFirstMOT
        {
            get { return _IsFirstMOT; }
            set { SetField(ref _IsFirstMOT, value); }
        }

        public string OdometerUnits
        {
            get
            {
                // Any non-null original odometer value selects kilometres; the leading space lets
                // the unit follow the number directly.
                if (MotData.OdometerOriginal != null)
                    return " kms";
                return " miles";
            }
        }

        public int DangerousCount
        {
            get { return _DangerousCount; }
            set { SetField(ref _DangerousCount, value); }
        }

        public int MajorCount
        {
            get { return _MajorCount; }
            set { SetField(ref _MajorCount, value); }
        }

        public int MinorCount
        {
            get { return _MinorCount; }
            set { SetField(ref _MinorCount, value); }
        }

        public bool DisplayDangerous
        {
            // Derived from the counter, so it becomes true once InitFailAndAdvisoryData has
            // counted at least one dangerous item.
            get { return DangerousCount > 0; }
            set { SetField(ref _DisplayDangerous, value); }
        }

        public bool DisplayMajor
        {
            get { return MajorCount > 0; }
            set { SetField(ref _DisplayMajor, value); }
        }

        public bool DisplayMinor
        {
            get { return MinorCount > 0; }
            set { SetField(ref _DisplayMinor, value); }
        }

        public bool DisplayDefectSummary
        {
            // For 0 dangerous, 1 major and 2 minor items the sum is 3, so the summary is shown.
            get { return (DangerousCount + MajorCount + MinorCount) > 0; }
            set { SetField(ref _DisplayDefectSummary, value); }
        }

        public bool HasAdvisories
        {
            get { return MotData.AdvisoryNoticeItems.Count > 0; }
        }

        public bool HasFailures
        {
            get { return MotData.ReasonsForFailure.Count > 0; }
        }

        public bool HasDangerousFailures
        {
            // Reads the count held on MotData, not this object's DangerousCount, which also
            // includes dangerous advisories.
            get { return MotData.DangerousCount > 0; }
        }

        public bool DisplayCopyButton
        {
            get { return (HasAdvisories == true || HasFailures == true); }
            set { SetField(ref _DisplayCopyButton, value); }
        }

        private void InitFailAndAdvisoryData()
        {
            // Counters start at zero and are only incremented in the loops below, so they end up
            // matching the rows added.
            DangerousCount = 0;
            MajorCount = 0;
            MinorCount = 0;

            // ========================
            // DEAL WITH THE FAILURES

            if (MotData.ReasonsForFailure.Count > 0)
            {
                AllFailures = "\n\nFailures:";
                foreach (string failure in MotData.ReasonsForFailure) // also called reasons for rejection.
                {
                    AllFailures += "\n• " + failure;

                    // Order matters: a failure containing both DANGEROUS and MAJOR is counted only
                    // as dangerous, and failures are never checked for MINOR.
                    if (failure.Contains("DANGEROUS"))
                    {
                        // The text drops its last 11 characters, so a 40-character failure keeps
                        // its first 29; the marker is expected to end the string.
                        Failures.Add(new MotFailureAdvisoryObject
                        {
                            Text = "• " + failure.Remove(failure.Length - 11),
                            DisplayDangerous = true,
                        });
                        DangerousCount = DangerousCount + 1;
                    }
                    else if (failure.Contains("MAJOR"))
                    {
                        // Drops the last 7 characters, so a 30-character failure keeps its first
                        // 23.
                        Failures.Add(new MotFailureAdvisoryObject
                        {
                            Text = "• " + failure.Remove(failure.Length - 7),
                            DisplayMajor = true,
                        });
                        MajorCount = MajorCount + 1;
                    }
                    else
                    {
                        // Without a recognised marker the row keeps its full text and no severity
                        // flag.
                        Failures.Add(new MotFailureAdvisoryObject
                        {
                            Text = "• " + failure
                        });
                    }
                }
            }

            // ========================
            // DEAL WITH THE ADVISORIES

            if (MotData.AdvisoryNoticeItems.Count > 0)
            {
                AllAdvisories = "\n\nAdvisories:";
                foreach (string advisory in MotData.AdvisoryNoticeItems)
                {
                    AllAdvisories += "\n• " + advisory;

                    // As with failures, DANGEROUS wins over MINOR, and advisories are never
                    // checked for MAJOR.
                    if (advisory.Contains("DANGEROUS"))
                    {
                        Advisories.Add(new MotFailureAdvisoryObject{
                            Text = "• " + advisory.Remove(advisory.Length - 11),
                            DisplayDangerous = true,
                        });
                        // Dangerous advisories add to the same counter as dangerous failures, so
                        // DisplayDangerous covers both lists.
                        DangerousCount = DangerousCount + 1;
                    }
                    else if (advisory.Contains("MINOR"))
                    {
                        // Same 7-character trim as for major failures.
                        Advisories.Add(new MotFailureAdvisoryObject
                        {
                            Text = "• " + advisory.Remove(advisory.Length - 7),
                            DisplayMinor = true,
                        });
                        MinorCount = MinorCount + 1;
                    }
                    else
                    {
                        Advisories.Add(new MotFailureAdvisoryObject
                        {
                            Text = "• " + advisory
                        });
                    }
                }
            }
        }
    }


    /// <summary>
    /// One bullet row in either list; the constructor of MotDetailCaroselViewObject sets at most
    /// one of the three flags per row.
    /// </summary>
    public class MotFailureAdvisoryObject : BaseBindableObject
    {
        private string _Text;
        private bool _DisplayMajor;
        private bool _DisplayMinor;
        private bool _DisplayDangerous;

        public string Text
        {
            get { return _Text; }
            set { SetField(ref _Text, value); }
        }

        public bool DisplayMajor
        {
            get { return _DisplayMajor; }
            set { SetField(ref _DisplayMajor, value); }
        }

        public bool DisplayMinor
        {
            get { return _DisplayMinor; }
            set { SetField(ref _DisplayMinor, value); }
        }

        public bool DisplayDangerous
        {
            get { return _DisplayDangerous; }
            set { SetField(ref _DisplayDangerous, value); }
        }
    }
}
