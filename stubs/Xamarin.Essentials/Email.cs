// Stands in for Xamarin.Essentials.Email and EmailMessage: there is no mail app, so the composed email is
// written to the console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("[email] to:" + string.Join(";", message.To ?? new List<string>()) + " subject:" + message.Subject + Environment.NewLine + message.Body);
            return Task.CompletedTask;
        }
    }
}
