/*
 * Builds, in code, a scrolling view of one MOT test record. CreateMotTestView stacks three
 * coloured frames: a header holding a white details panel, a reasons-for-failure list and an
 * advisory list. Every text, colour and visibility value comes from bindings, so they resolve
 * against whatever BindingContext the returned view gets or inherits. The small static helpers
 * give labels, spans and count badges a shared look. LookupResource supplies converters and
 * colours, checking page resources first and then application resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using GalveTor.ViewModels;
using GalveTor.Models;
using GalveTor.Services;
using Newtonsoft.Json;
using GalveTor.Controls;
using GalveTor.Converters;
using FontAwesome;

namespace GalveTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MotDetailsPage : BaseContentPage
    {
        public MotDetailsPage()
        {
            // Loads the page's XAML, which may add entries to the page Resources that
            // LookupResource searches before the application-wide dictionary.
            InitializeComponent();
        }

        // Builds the content shown for a single MOT test.
        private View CreateMotTestView()
        {
            // Root of the tree; everything is added to mainLayout and only attached here at the
            // end, so the finished view is returned as one unit.
            var scrollView = new ScrollView();
            var mainLayout = new StackLayout();

            // Header with status and test details
            var headerFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                Padding = new Thickness(5, 10, 5, 5),
                CornerRadius = 10,
                HasShadow = false
            };
            // The converter receives the whole MotData object, so the header colour is recomputed
            // only when MotData itself is replaced, not when one of its inner properties changes.
            headerFrame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("MotData") { Converter = LookupResource<IValueConverter>("MotColour") });

            var headerLayout = new StackLayout();

            var statusLayout = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Horizontal
            };
            var motImage = new Image
            {
                Source = (ImageSource)new ImageResourceExtension { Source = "GalveTor.Resources.Images.General.mot_white.png" }.ProvideValue(null),
                IsOpaque = true,
                Aspect = Aspect.AspectFit,
                HeightRequest = 25
            };
            statusLayout.Children.Add(motImage);
            var statusLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            // Like the header colour, the status text is derived from the whole MotData object
            // through a resource converter, not from a single field.
            statusLabel.SetBinding(Label.TextProperty,
                new Binding("MotData") { Converter = LookupResource<IValueConverter>("MotStatus") });
            statusLayout.Children.Add(statusLabel);
            headerLayout.Children.Add(statusLayout);

            var detailsFrame = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = new Thickness(7, 5, 5, 5),
                CornerRadius = 5
            };
            // The grey background combined with Spacing 1 and white child labels leaves 1-unit
            // gaps where the grey shows through, which draws thin divider lines between the detail
            // rows.
            var detailsLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EDEFF0"),
                Spacing = 1
            };

            // Date of test
            var testDateLabel = CreateDetailLabel();
            // TargetNullValue replaces a resolved null date with "Not Available"; a non-null date
            // formats as, for example, "05 March 2021".
            testDateLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Date of Test: ", Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("MotData.TestDate") { StringFormat = "{0:dd MMMM yyyy}", TargetNullValue = "Not Available" }, Color.Black, NamedSize.Medium)
                }
            };
            detailsLayout.Children.Add(testDateLabel);

            // Time of test, not shown for HGVs
            var testTimeLabel = CreateDetailLabel();
            testTimeLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsHGV") { Converter = LookupResource<IValueConverter>("GetOppositeBooleanValue") });
            // Only this span sets both values: TargetNullValue is used when TestDate resolves to
            // null, and FallbackValue "N/A" when the binding cannot produce a value at all.
            // "{0:t}" is the culture's short time pattern.
            testTimeLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Time of Test: ", Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("MotData.TestDate") { StringFormat = "{0:t}", TargetNullValue = "Not Available", FallbackValue = "N/A" }, Color.Black, NamedSize.Medium)
                }
            };
            detailsLayout.Children.Add(testTimeLabel);

            // Expiry date
            var expiryLabel = CreateDetailLabel();
            // No converter is used, so the value at MotData.TestResult is applied to IsVisible as
            // it stands, and the row shows only when that value is true.
            expiryLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MotData.TestResult"));
            expiryLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Expiry date: ", Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("MotData.ExpiryDate") { StringFormat = "{0:dd MMMM yyyy}", TargetNullValue = "Not Available" }, Color.Black, NamedSize.Medium)
                }
            };
            detailsLayout.Children.Add(expiryLabel);

            // Odometer, not shown for HGVs
            var odometerLabel = CreateDetailLabel();
            odometerLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsHGV") { Converter = LookupResource<IValueConverter>("GetOppositeBooleanValue") });
            // "{0:N0}" adds group separators and drops decimals, so 123456 shows as "123,456" in
            // an English culture. The units follow as a separate bold span with no space added
            // here.
            odometerLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Odometer: ", Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("MotData.Odometer") { StringFormat = "{0:N0}" }, Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("OdometerUnits"), Color.Black, NamedSize.Medium)
                }
            };
            detailsLayout.Children.Add(odometerLabel);

            // Odometer difference
            var differenceLabel = CreateDetailLabel();
            differenceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFirstMOT"));
            // Passing null text and Color.Default makes CreateTextSpan leave Text and TextColor
            // unset, so the bindings below are the only source for both values.
            var differenceSpan = CreateTextSpan(null, Color.Default, NamedSize.Medium, true);
            differenceSpan.SetBinding(Span.TextProperty, new Binding("OdometerDifference"));
            // The number span and the units span bind their colour to the same path, so the
            // difference and its units always share one colour.
            differenceSpan.SetBinding(Span.TextColorProperty, new Binding("IsMileageDiscrepancy"));
            var differenceUnitsSpan = CreateTextSpan(null, Color.Default, NamedSize.Medium, true);
            differenceUnitsSpan.SetBinding(Span.TextProperty, new Binding("OdometerUnits"));
            differenceUnitsSpan.SetBinding(Span.TextColorProperty, new Binding("IsMileageDiscrepancy"));
            differenceLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Difference: ", Color.Black, NamedSize.Medium),
                    differenceSpan,
                    differenceUnitsSpan
                }
            };
            detailsLayout.Children.Add(differenceLabel);

            // Test number
            var testNumberLabel = CreateDetailLabel();
            testNumberLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateTextSpan("Test number: ", Color.Black, NamedSize.Medium),
                    CreateBoundSpan(new Binding("MotData") { Converter = LookupResource<IValueConverter>("MotNumber") }, Color.Black, NamedSize.Medium)
                }
            };
            detailsLayout.Children.Add(testNumberLabel);

            // Defect summary
            var defectSummaryLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 5,
                Padding = new Thickness(0, 10, 0, 10)
            };
            // This hides the whole summary block. Each badge inside also has its own visibility
            // binding, so a visible summary can still show only some of the three counts.
            defectSummaryLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayDefectSummary"));
            defectSummaryLayout.Children.Add(new Label
            {
                Text = "Defect Summary: ",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });

            var defectCountsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            // Dangerous passes alignStart false, so its frame keeps the Frame's default
            // HorizontalOptions. Major and Minor are pinned to Start.
            defectCountsLayout.Children.Add(CreateCountBadge(Color.Red, "DisplayDangerous", "Dangerous: ", "DangerousCount", false));
            defectCountsLayout.Children.Add(CreateCountBadge(Color.Red, "DisplayMajor", "Major: ", "MajorCount", true));
            defectCountsLayout.Children.Add(CreateCountBadge(Color.FromHex("#FFC300"), "DisplayMinor", "Minor: ", "MinorCount", true));
            defectSummaryLayout.Children.Add(defectCountsLayout);
            detailsLayout.Children.Add(defectSummaryLayout);

            detailsFrame.Content = detailsLayout;
            headerLayout.Children.Add(detailsFrame);
            headerFrame.Content = headerLayout;
            mainLayout.Children.Add(headerFrame);

            // Reasons for failure
            var statusRed = LookupResource<Color>("StatusRed");
            var failuresFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                BackgroundColor = statusRed,
                Padding = new Thickness(5),
                CornerRadius = 10,
                HasShadow = false
            };
            failuresFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasFailures"));

            var failuresContainer = new StackLayout();
            var failuresHeaderFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = statusRed,
                Padding = new Thickness(5, 5, 5, 0),
                CornerRadius = 0,
                HasShadow = false
            };
            failuresHeaderFrame.Content = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateTextSpan("Reason(s) for failure: ", Color.White, NamedSize.Medium, true),
                        CreateBoundSpan(new Binding("MotData.ReasonsForFailure.Count"), Color.White, NamedSize.Medium)
                    }
                }
            };
            failuresContainer.Children.Add(failuresHeaderFrame);

            var failureLayout = new StackLayout
            {
                StyleId = "FailureLayout",
                Padding = new Thickness(0),
                BackgroundColor = statusRed,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 1
            };
            // BindableLayout creates one child per item in Failures using the item template. When
            // Failures is null or empty, it shows the empty view template instead.
            failureLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Failures"));
            BindableLayout.SetItemTemplate(failureLayout, CreateDefectItemTemplate());
            BindableLayout.SetEmptyViewTemplate(failureLayout, CreateEmptyItemTemplate());
            failuresContainer.Children.Add(failureLayout);
            failuresFrame.Content = failuresContainer;
            mainLayout.Children.Add(failuresFrame);

            // Advisory notices
            var statusAmber = LookupResource<Color>("StatusAmber");
            var advisoriesFrame = new Frame
            {
                Margin = new Thickness(5, 0, 5, 0),
                BackgroundColor = statusAmber,
                Padding = new Thickness(5),
                CornerRadius = 10,
                HasShadow = false
            };
            advisoriesFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAdvisories"));

            var advisoriesContainer = new StackLayout();
            var advisoriesHeaderFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = statusAmber,
                Padding = new Thickness(5, 5, 5, 0),
                CornerRadius = 0,
                HasShadow = false
            };
            advisoriesHeaderFrame.Content = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateTextSpan("Advisory notice item(s): ", Color.White, NamedSize.Medium, true),
                        CreateBoundSpan(new Binding("MotData.AdvisoryNoticeItems.Count"), Color.White, NamedSize.Medium)
                    }
                }
            };
            advisoriesContainer.Children.Add(advisoriesHeaderFrame);

            var advisoryLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = statusAmber,
                Spacing = 1
            };
            advisoryLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Advisories"));
            // The advisory rows use the same item and empty templates as the failure rows, so both
            // lists render their items the same way.
            BindableLayout.SetItemTemplate(advisoryLayout, CreateDefectItemTemplate());
            BindableLayout.SetEmptyViewTemplate(advisoryLayout, CreateEmptyItemTemplate());
            advisoriesContainer.Children.Add(advisoryLayout);
            advisoriesFrame.Content = advisoriesContainer;
            mainLayout.Children.Add(advisoriesFrame);

            scrollView.Content = mainLayout;

            // The view tree is built in code, so no name is registered for it automatically.
            // Registering failureLayout in a scope on the returned root lets
            // FindByName("FailureLayout") locate the failures list from that view.
            var nameScope = new NameScope();
            NameScope.SetNameScope(scrollView, nameScope);
            ((INameScope)nameScope).RegisterName("FailureLayout", failureLayout);

            return scrollView;
        }

        /// <summary>
        /// Searches the page's own Resources first and falls back to Application.Current.Resources,
        /// so a page-level entry overrides an application entry with the same key. A missing key in
        /// the application dictionary is not caught here. A value of the wrong type fails at the
        /// (T) cast.
        /// </summary>
        private T LookupResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }

        private static Label CreateDetailLabel()
        {
            // All detail rows share this look. The white background is what makes the grey gaps in
            // detailsLayout show up as row dividers.
            return new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Font size always comes from the named size measured for Label. Text and colour are set
        /// only when they are non-null or non-Default, and bold only when requested. Anything left
        /// unset keeps the Span default and stays free for a later SetBinding.
        /// </summary>
        private static Span CreateTextSpan(string text, Color textColor, NamedSize size, bool bold = false)
        {
            var span = new Span
            {
                FontSize = Device.GetNamedSize(size, typeof(Label))
            };
            if (text != null)
            {
                span.Text = text;
            }
            if (textColor != Color.Default)
            {
                span.TextColor = textColor;
            }
            if (bold)
            {
                span.FontAttributes = FontAttributes.Bold;
            }
            return span;
        }

        /// <summary>
        /// Bound values are always bold, which sets them apart from their plain captions. Passing
        /// Color.Default leaves the colour unset, just as it does in CreateTextSpan.
        /// </summary>
        private static Span CreateBoundSpan(Binding binding, Color textColor, NamedSize size)
        {
            var span = CreateTextSpan(null, textColor, size, true);
            span.SetBinding(Span.TextProperty, binding);
            return span;
        }

        /// <summary>
        /// For example, (Color.Red, "DisplayMajor", "Major: ", "MajorCount", true) gives a red
        /// rounded frame aligned to Start. It is visible while DisplayMajor is true and reads
        /// "Major: " followed by the bound MajorCount, both in small white bold text.
        /// </summary>
        private static Frame CreateCountBadge(Color backgroundColor, string isVisiblePath, string caption, string countPath, bool alignStart)
        {
            var frame = new Frame
            {
                BackgroundColor = backgroundColor,
                Padding = new Thickness(2),
                CornerRadius = 5,
                HasShadow = false
            };
            if (alignStart)
            {
                frame.HorizontalOptions = LayoutOptions.Start;
            }
            // The visibility path and the count path are plain binding paths, so each is resolved
            // against the badge's inherited BindingContext.
            frame.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
            frame.Content = new Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateTextSpan(caption, Color.White, NamedSize.Small, true),
                        CreateBoundSpan(new Binding(countPath), Color.White, NamedSize.Small)
                    }
                }
            };
            return frame;
        }
    }
}
