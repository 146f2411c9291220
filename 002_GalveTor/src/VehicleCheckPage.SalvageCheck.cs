/*
 * Rebuilds the salvage report section of the vehicle check page from the current model's salvage
 * results. InitSalvageCheckDisplay empties SalvageReportDetailLayout and then adds one dark red
 * card per SalvageResult, each holding a header and a white panel of label rows. When the list is
 * null or empty, it adds a single "No Salvage Records" card instead. It runs after
 * HandleViewVehicleDetailsEvent swaps in a new Vdm, and it does nothing unless Vdm reports a
 * salvage check. Each record card wires two buttons to page handlers: one leaves for the mileage
 * data tab, and the other carries the record's ExternalUrl to ViewSalvageCheckImages.
 */
using NodaTime;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PCLStorage;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfChart.XForms;
using Plugin.Share;
using Xamarin.Forms.PlatformConfiguration;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Microsoft.AppCenter.Analytics;
using System.Linq.Expressions;
using Syncfusion.SfImageEditor.XForms;

namespace GalveTor {
    public partial class VehicleCheckPage : BaseContentPage {
        private void InitSalvageCheckDisplay() {
            // The method checks the flag itself. A call when the model has no salvage check
            // therefore leaves the layout untouched, including any cards already in it.
            if (Vdm.IsVehicleSalvageChecked) {
                // Clearing first means repeated calls replace the cards rather than stacking a
                // second copy under the first.
                this.SalvageReportDetailLayout.Children.Clear();
                // For a missing list, the null-conditional Count yields null, and null > 0 is
                // false. So both a null and an empty SalvageResult list fall to the "No Salvage
                // Records" card; otherwise one card is built per record.
                if (Vdm.VdmSalvageResults.SalvageResult?.Count > 0) {
                    // Each pass builds a fresh set of controls for one record; the only thing the
                    // cards share is the page's click handlers.
                    foreach (SalvageResult salvage in Vdm.VdmSalvageResults.SalvageResult) {
                        // This is the outer card. Its dark red background and 10-unit padding show
                        // as a border around the white details frame placed inside it.
                        var border = new Frame {
                            Margin = new Thickness(0, 2, 0, 0),
                            CornerRadius = 10,
                            BackgroundColor = Color.FromHex("#660000"),
                            Padding = new Thickness(10),
                            HasShadow = false
                        };
                        // A vertical stack that places the header label above the white details
                        // frame.
                        var stack = new StackLayout();
                        // The header is one label of two spans. This keeps the icon glyph, drawn
                        // from the FontAwesomeSolid font, on the same line and at the same size as
                        // the bold title.
                        var label = new Label {
                            FormattedText = new FormattedString {
                                Spans =
                                                {
                                                    new Span () {
                                                        Text = "\uF5E1",
                                                        FontFamily = "FontAwesomeSolid",
                                                        ForegroundColor = Color.White,
                                                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                                    },
                                                    new Span() {
                                                        Text = " Salvage Report Details",
                                                        ForegroundColor = Color.White,
                                                        FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
                                                        FontAttributes=FontAttributes.Bold
                                                    }
                                                }
                            },
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        };
                        stack.Children.Add(label);
                        // The white inner frame has 3 units of vertical padding, and its single
                        // child is the stack of detail rows.
                        var srframe = new Frame {
                            CornerRadius = 5,
                            BackgroundColor = Color.White,
                            Padding = new Thickness(0, 3),
                            HasShadow = false
                        };
                        // This stack holds every detail row. Its gray background and Spacing of 1
                        // show as one-unit divider lines between the white rows.
                        var separator = new StackLayout {
                            BackgroundColor = Color.LightGray,
                            Spacing = 1
                        };
                        // Make is built as one label with a caption span and a bold value span.
                        // The rows after it use a horizontal stack of two labels, but both give
                        // the same caption-then-bold-value look.
                        var Make = new Label {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            FormattedText = new FormattedString {
                                Spans =
        {
            new Span() {
                Text="Make: ",
                FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
                        },
                    new Span() {
                                Text=salvage.Make,
                    TextColor=Color.Black,
                                FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
                                FontAttributes=FontAttributes.Bold
                            }
                        }
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center
                        };
                        //Make
                        var Model = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // Spacing 0 on the row keeps the value label right against its caption,
                        // whose text ends with a space.
                        Model.Children.Add(new Label() {
                            Text = "Model: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // Values are copied from the record when the card is built, not bound. A
                        // later change to the record reaches these labels only after
                        // InitSalvageCheckDisplay runs again.
                        Model.Children.Add(new Label() {
                            Text = salvage.Model,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Model
                        var Year = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // Every two-label row follows this pattern: a regular-weight caption
                        // ending in a space, then a bold value label, both small, black,
                        // left-aligned and vertically centred.
                        Year.Children.Add(new Label() {
                            Text = "Year: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // Year is not a string on the record, so it is turned into text with
                        // ToString before display.
                        Year.Children.Add(new Label() {
                            Text = salvage.Year.ToString(),
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Year
                        var Reg = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // The Reg row pairs its caption with the custom plate control instead of a
                        // second label.
                        Reg.Children.Add(new Label() {
                            Text = "Reg: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // The registration is set directly from the record's Vrm. The list row
                        // template, by contrast, binds the same control to Vrm.
                        Reg.Children.Add(new Controls.RegistrationPlate() {
                            Registration = salvage.Vrm
                        });
                        //Reg
                        var VIN = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // The caption says end digits, but the value is shown exactly as Vin holds
                        // it; nothing here trims it.
                        VIN.Children.Add(new Label() {
                            Text = "VIN (end digits): ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        VIN.Children.Add(new Label() {
                            Text = salvage.Vin,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //VIN
                        var CC = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        CC.Children.Add(new Label() {
                            Text = "Cylinder Capacity: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // Cc is shown as the record's text, with no unit or number formatting
                        // added.
                        CC.Children.Add(new Label() {
                            Text = salvage.Cc,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //CC
                        var Transmission = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        Transmission.Children.Add(new Label() {
                            Text = "Transmission: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // This row and the ones that follow copy the record's string fields
                        // straight into Text. A null field leaves the value label blank beside its
                        // caption.
                        Transmission.Children.Add(new Label() {
                            Text = salvage.TransmissionType,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Transmission
                        var DriveType = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // The record's DriveType value is shown under the caption "Wheelplan".
                        DriveType.Children.Add(new Label() {
                            Text = "Wheelplan: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        DriveType.Children.Add(new Label() {
                            Text = salvage.DriveType,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Wheelplan
                        var Fuel = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        Fuel.Children.Add(new Label() {
                            Text = "Fuel: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        Fuel.Children.Add(new Label() {
                            Text = salvage.Fuel,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Fuel
                        var Mileage = new StackLayout {
                            BackgroundColor = Color.White,
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // The mileage row has no padding of its own because it sits inside
                        // mileageStack, which supplies the 7-unit padding for both this row and
                        // the button below it.
                        Mileage.Children.Add(new Label() {
                            Text = "Mileage at Salvage: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // Mileage is already text on the record and is shown as is, with no unit
                        // appended.
                        Mileage.Children.Add(new Label() {
                            Text = salvage.Mileage,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Mileage
                        var ViewHistoryButton = new Button {
                            Margin = new Thickness(0, 10, 0, 10),
                            CornerRadius = 20,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 240,
                            BackgroundColor = Color.FromHex("#660000"),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            Text = "View Mileage Data"
                        };
                        // Every card's button is attached to the page's ViewMileageDataPage
                        // handler, which pops this page and asks for the mileage data tab. The
                        // buttons go away with their cards when the layout is cleared.
                        ViewHistoryButton.Clicked += ViewMileageDataPage;
                        // This vertical stack pairs the mileage row with its button, so both share
                        // one white block between two divider lines.
                        var mileageStack = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Vertical,
                            Spacing = 5,
                            Children =
                                            {
                                                Mileage,ViewHistoryButton
                                            }
                        };
                        var salcat = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        salcat.Children.Add(new Label() {
                            Text = "Category: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        salcat.Children.Add(new Label() {
                            Text = salvage.Category,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Category
                        var salDesc = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Spacing = 5
                        };
                        // Description uses a vertical stack, unlike the rows around it, so a long
                        // text sits on its own line below the caption instead of beside it.
                        salDesc.Children.Add(new Label() {
                            Text = "Description: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        salDesc.Children.Add(new Label() {
                            Text = salvage.Description,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Description
                        var salloc = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        salloc.Children.Add(new Label() {
                            Text = "Location of Sale: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        salloc.Children.Add(new Label() {
                            Text = salvage.Location,
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Location of sale
                        var saldate = new StackLayout {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(7),
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        saldate.Children.Add(new Label() {
                            Text = "Date of Sale: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // The sale date uses the same day, abbreviated month, four-digit year
                        // pattern as the transfer dates in the list template, so dates read alike
                        // across the page.
                        saldate.Children.Add(new Label() {
                            Text = salvage.SaleDate.ToString("dd MMM yyyy"),
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Date of sale
                        var imageCount = new StackLayout {
                            BackgroundColor = Color.White,
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0d
                        };
                        // Like the mileage row, the image count row has no padding of its own;
                        // salCount around it supplies the padding.
                        imageCount.Children.Add(new Label() {
                            Text = "No. of Images: ",
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        });
                        // The count is shown even when it is zero, and the images button below is
                        // added in that case too.
                        imageCount.Children.Add(new Label() {
                            Text = salvage.ImageCount.ToString(),
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        });
                        //Image Count
                        var ViewImagesButton = new Button {
                            Margin = new Thickness(0, 10, 0, 10),
                            CornerRadius = 20,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 240,
                            BackgroundColor = Color.FromHex("#660000"),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            Text = "View Vehicle Images",
                            CommandParameter = salvage.ExternalUrl
                        };
                        // One ViewSalvageCheckImages handler serves every card. What differs per
                        // button is the record's ExternalUrl, set as its CommandParameter.
                        ViewImagesButton.Clicked += ViewSalvageCheckImages;
                        // This is the last block of the panel, holding the image count and the
                        // images button together in one white area.
                        var salCount = new StackLayout {
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(7),
                            Spacing = 5,
                            Children =
                                            {
                                                imageCount,
                                                ViewImagesButton
                                            }
                        };
                        // The order of these Add calls is the top-to-bottom order of rows on the
                        // card. Adding, removing or moving a row means changing this list as well
                        // as building the row above.
                        separator.Children.Add(Make);
                        separator.Children.Add(Model);
                        separator.Children.Add(Year);
                        separator.Children.Add(Reg);
                        separator.Children.Add(VIN);
                        separator.Children.Add(CC);
                        separator.Children.Add(Transmission);
                        separator.Children.Add(DriveType);
                        separator.Children.Add(Fuel);
                        separator.Children.Add(mileageStack);
                        separator.Children.Add(salcat);
                        separator.Children.Add(salDesc);
                        separator.Children.Add(salloc);
                        separator.Children.Add(saldate);
                        separator.Children.Add(salCount);
                        // Assembly runs inside out: rows into the gray stack, the stack into the
                        // white frame, the frame under the header, and the whole into the red
                        // card.
                        srframe.Content = separator;
                        stack.Children.Add(srframe);
                        border.Content = stack;
                        // Cards are appended in the same order as the SalvageResult list, so the
                        // first record appears at the top.
                        this.SalvageReportDetailLayout.Children.Add(border);
                    }
                } else {
                    // The fallback card has the same red styling and header layout as a record
                    // card, but it sets no CornerRadius.
                    var border = new Frame {
                        Margin = new Thickness(0, 2, 0, 0),
                        BackgroundColor = Color.FromHex("#660000"),
                        Padding = new Thickness(10, 10, 10, 10),
                        HasShadow = false
                    };
                    var stack = new StackLayout();
                    var label = new Label {
                        FormattedText = new FormattedString {
                            Spans =
                                            {
                                                new Span () {
                                                    // This header also uses a FontAwesomeSolid glyph as
                                                    // its icon; the font family resolves to
                                                    // FontAwesomeSolid on every platform.
                                                    Text = "\uF00C",
                                                    FontFamily = Device.RuntimePlatform.Equals("iOS") ? "FontAwesomeSolid" : "FontAwesomeSolid",
                                                    ForegroundColor = Color.White,
                                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                                },
                                                new Span() {
                                                    Text = " No Salvage Records",
                                                    ForegroundColor = Color.White,
                                                    FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
                                                    FontAttributes=FontAttributes.Bold
                                                }
                                            }
                        },
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    // An explanatory line below the header, in white so it reads against the red
                    // card.
                    var norec = new Label {
                        Text = "There were no salvage records reported for this registration",
                        TextColor = Color.White,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // Only the header and this message go into the card; unlike a record card,
                    // there is no white inner frame.
                    stack.Children.Add(label);
                    stack.Children.Add(norec);
                    border.Content = stack;
                    // Because the layout was cleared above, this card is the layout's only child
                    // in this branch.
                    this.SalvageReportDetailLayout.Children.Add(border);
                }
            }
        }
    }
}
