/*
 * Message object carrying a logged-in flag, set by the constructor and writable afterwards.
 */
namespace GalveTor.Events
{
    public class LoginEvent
    {
        public LoginEvent(bool loggedIn)
        {
            this.loggedIn = loggedIn;
        }
        public bool loggedIn { get; set; }
    }
}
