/*
 * Shows why a login failed: the constructor builds a formatted message from the server text and
 * binds it to the popup through UserHelpMessage. The message starts with a fixed heading and the
 * server text in bold, followed by guidance picked by matching known phrases in the lowercased
 * server text. The contact-support handler reuses the stored email and message to call SendEmail
 * on the page passed in.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTor.Models;
using GalveTor.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PubSub;
using GalveTor.CustomRenderers;
using GalveTor.Base;
using GalveTor.ViewModels;
using GalveTor.Models.Entities;

namespace GalveTor.Popups {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSupportPopup : BasePopup {

        /// <summary>
        /// All three are set once in the constructor before InitializeComponent; Email and Message
        /// later fill the support email body.
        /// </summary>
        private readonly String Email;
        private readonly String Message;
        private readonly Object Page;

        FormattedString _UserHelpMessage;
        /// <summary>
        /// Assigned once after the spans are built and before BindingContext is set, so the binding
        /// picks up the finished message.
        /// </summary>
        public FormattedString UserHelpMessage {
            get {
                return _UserHelpMessage;
            }
            set {
                SetField(ref _UserHelpMessage, value);
            }
        }

        public LoginSupportPopup(String _message, String _email, Object _page) {

            Page = _page;
            Email = _email;
            Message = _message;

            InitializeComponent();

            FormattedString myMessage = new FormattedString();

            myMessage.Spans.Add(new Span { Text = "Log in unsuccessful due to the following:\n\n", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))});
            myMessage.Spans.Add(new Span { Text = Message, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });

            // The server message is lowercased before matching, so "Your email address or password
            // is incorrect." takes this branch whatever its capitalisation; the phrases are tested
            // in order and the first match wins.
            if (Message.ToLower().Contains("your email address or password is incorrect")) {
                // We know from testing that premium purchases do not log you in automatically	  
                // in-app-wise :(
                myMessage.Spans.Add(new Span { Text = "\n\nIf you have not registered an account you will need to use the sign-up option to create an account before you can log in.\n\n", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
                myMessage.Spans.Add(new Span { Text = "Please note:", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes=FontAttributes.Bold });
                // The non-breaking space keeps "a" on the same line as the amber "premium" word
                // that follows.
                myMessage.Spans.Add(new Span { Text = " if you are a\u00A0", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
                // The colour comes from the application resource StatusAmber, looked up when this
                // span is built.
                myMessage.Spans.Add(new Span { Text = "premium", FontAttributes=FontAttributes.Bold, TextColor = (Color)Application.Current.Resources["StatusAmber"], FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
                myMessage.Spans.Add(new Span { Text = " user you will still need to register an account if you want to log in and use backup & restore.", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            } else if (Message.ToLower().Contains("you can not login until you have verified your email")) {
                myMessage.Spans.Add(new Span {
                    Text =
                        "\n\nTo be able to log in you must verify your account first by"
                        + " clicking on the link in the email we sent to you after you registered.\n\n",
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                });
                myMessage.Spans.Add(new Span {
                    Text = "Please check your email inbox, junk and spam folders.",
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                });
            } else {
                // Any message matching neither phrase gets the generic retry-or-contact text.
                myMessage.Spans.Add(new Span { Text = "\n\nThere was an issue trying to log in.\n\n", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
                myMessage.Spans.Add(new Span { Text = "Please re-try or contact us if you need support.", TextColor = Color.Black, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) });
            }


            UserHelpMessage = myMessage;

            BindingContext = this;

        }

        /// <summary>
        /// Casts the stored page to BaseContentPage and calls SendEmail with a body holding the
        /// typed address and the server message.
        /// </summary>
        private void ContactSupportClicked(object sender, EventArgs e) {
            ((BaseContentPage)Page).SendEmail("User Account Support", "User email: " + Email + "\nServer response: " + Message);
        }
    }
}
