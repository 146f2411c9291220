/*
 * Shows the example check records for the vehicle the app has selected, as a list of read-only
 * cards. The constructor loads the XAML, sets the page's binding context to
 * `GalveTorApp.Instance.SelectedVehicleExamples`, then replaces the template container's item
 * template factory with a cell built in code. Each cell is a one-column grid of four label rows
 * separated by thin grey lines. Every label pairs a plain caption span with a bold value span from
 * `BoldSpan`. The cause-of-damage value goes through a converter that `FindResource` looks up in
 * the page's resources, then in the application's.
 */
using System;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using GalveTor.Controls;
using GalveTor.Shared;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GalveTor
{
    public partial class ExampleVehicleCheckPage : BaseContentPage
    {
        public ExampleVehicleCheckPage()
        {
            // This must run first, because `TemplateContainer` and any page resources defined in
            // XAML are set up here, and the template code below reads both.
            InitializeComponent ();
            
            // This is the page's own context. Bindings inside each cell resolve against the
            // binding context the container gives that cell, not directly against this object.
            BindingContext = GalveTorApp.Instance.SelectedVehicleExamples;

            // Item template for the example checks
            (TemplateContainer.ItemTemplate as DataTemplate).LoadTemplate =
               new Func<object>(delegate ()
               {
                   // The factory runs once for each cell the container creates, so every cell gets
                   // fresh views and spans. The cell is disabled, so it is display-only. Grid rows
                   // alternate between 30-unit text rows and 1-unit separator rows (30, 1, 30, 1,
                   // 30, 1, 30), giving a fixed height of 124. Labels sit in rows 0, 2, 4 and 6,
                   // and lines in rows 1, 3 and 5.
                   return new ViewCell { 
                       IsEnabled = false,
                       View = new Grid
                        {
                                Margin = new Thickness(5, 0, 0, 0),
                                BackgroundColor = Color.White,
                                VerticalOptions = LayoutOptions.Start,
                                RowSpacing = 0,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(30)},
                                    new RowDefinition { Height = new GridLength(1)},

                                    new RowDefinition { Height = new GridLength(30)},
                                    new RowDefinition { Height = new GridLength(1)},

                                    new RowDefinition { Height = new GridLength(30)},
                                    new RowDefinition { Height = new GridLength(1)},

                                    new RowDefinition { Height = new GridLength(30)},
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                                },
                                Children =
                                {
                                    // Row 1
                                    {
                                        new Label
                                        {
                                            // The white background and fill options make the label
                                            // cover its whole 30-unit row. Vertical centring keeps
                                            // single-line text in the middle of it.
                                            BackgroundColor = Color.White,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            TextColor = Color.Black,
                                            FormattedText = new FormattedString
                                            {
                                                Spans =
                                                {
                                                    new Span
                                                    {
                                                        // The null argument is cast because a bare null
                                                        // would match both the `Element` and `Type`
                                                        // overloads of `GetNamedSize`. The cast selects the
                                                        // element overload with no specific element.
                                                        Text = "Category: ",
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, (VisualElement)null),
                                                    },
                                                    BoldSpan(new Binding("WrittenOffCategory")),
                                                },
                                            },
                                        },
                                        0, 0
                                    },
                                    
                                    // Line
                                    {
                                        new BoxView
                                        {
                                            // The negative left margin cancels the grid's 5-unit
                                            // left margin, so the line runs to the cell's left
                                            // edge while the labels stay indented. The line is
                                            // placed in a 1-unit row, so that row's height bounds
                                            // it rather than the height request.
                                            Margin = new Thickness(-5, 0, 0, 0),
                                            HeightRequest = 2,
                                            BackgroundColor = Color.LightGray,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                        },
                                        0, 1
                                    },
                                    

                                    //Row 2
                                    {
                                        new Label
                                        {
                                            // This is the second text row, in grid row 2, styled
                                            // the same as the first so the rows line up.
                                            BackgroundColor = Color.White,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            TextColor = Color.Black,
                                            FormattedText = new FormattedString
                                            {
                                                Spans =
                                                {
                                                    new Span
                                                    {
                                                        // The string format renders the bound loss date as a
                                                        // two-digit day, the month's abbreviated name, and a
                                                        // four-digit year. The month name comes from the
                                                        // current culture.
                                                        Text = "Date Recorded: ",
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, (VisualElement)null),
                                                    },
                                                    BoldSpan(new Binding("LossDate", stringFormat: "{0:dd MMM yyyy}")),
                                                },
                                            },
                                        },
                                        0, 2
                                    },
                                    
                                    // Line
                                    {
                                        new BoxView
                                        {
                                            // This separator sits between the date row and the
                                            // registration row, in grid row 3.
                                            Margin = new Thickness(-5, 0, 0, 0),
                                            HeightRequest = 2,
                                            BackgroundColor = Color.LightGray,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                        },
                                        0, 3
                                    },

                                    //Row 3
                                    {
                                        new Label
                                        {
                                            // This is the third text row, in grid row 4. Its bold
                                            // value is bound to the item's `Vrm` property.
                                            BackgroundColor = Color.White,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            TextColor = Color.Black,
                                            FormattedText = new FormattedString
                                            {
                                                Spans =
                                                {
                                                    new Span
                                                    {
                                                        Text = "Registration: ",
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, (VisualElement)null),
                                                    },
                                                    BoldSpan(new Binding("Vrm")),
                                                },
                                            },
                                        },
                                        0, 4
                                    },
                                    
                                    // Line
                                    {
                                        new BoxView
                                        {
                                            // This is the last separator, in grid row 5. No line
                                            // follows the final text row, so the card ends
                                            // directly after row 6.
                                            Margin = new Thickness(-5, 0, 0, 0),
                                            HeightRequest = 2,
                                            BackgroundColor = Color.LightGray,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                        },
                                        0, 5
                                    },

                                    //Row 4
                                    {
                                        new Label
                                        {
                                            // This is the fourth text row, in grid row 6, the last
                                            // row the grid defines.
                                            BackgroundColor = Color.White,
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            TextColor = Color.Black,
                                            FormattedText = new FormattedString
                                            {
                                                Spans =
                                                {
                                                    new Span
                                                    {
                                                        // The "." path binds the whole item, so the
                                                        // converter receives the item object itself and
                                                        // supplies the displayed text. The resource is
                                                        // looked up every time a cell is built. A direct
                                                        // cast is used, so a resource under this key that is
                                                        // not an `IValueConverter` throws when the cell is
                                                        // created.
                                                        Text = "Cause of damage: ",
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, (VisualElement)null),
                                                    },
                                                    BoldSpan(new Binding(".", converter: (IValueConverter)FindResource("CauseOfDamage"))),
                                                },
                                            },
                                        },
                                        0, 6
                                    },
                                }
                        }
                    };
			
               }
           );

            // The title is set after the template is installed. Nothing in the template depends on
            // it.
            Title = "Example check";
        }

        /// <summary>
        /// This builds the bold value span shared by all four rows. It takes any `BindingBase`, so
        /// callers can add a string format or converter. The method uses no page state, so it is
        /// static. Each call returns a new span, so no span is shared between cells.
        /// </summary>
        static Span BoldSpan(BindingBase binding)
        {
            var span = new Span
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, (VisualElement)null),
            };
            // The binding is attached after construction because an object initializer cannot set
            // a binding. The span gets its binding context through its label, so the path resolves
            // against the cell's item.
            span.SetBinding(Span.TextProperty, binding);
            return span;
        }

        /// <summary>
        /// Returns the first match, checking the page's own dictionary before falling back to the
        /// application-wide one.
        /// </summary>
        object FindResource(string key)
        {
            // `Resources` is checked for null because a page with no dictionary of its own may not
            // have one. `TryGetValue` avoids an exception when only the application defines the
            // key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The application dictionary is read with its indexer, so a key missing from both
            // places throws here instead of returning null.
            return Application.Current.Resources[key];
        }
	}
}
