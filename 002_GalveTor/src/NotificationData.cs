/*
 * Carries the content and context of one notification: when it happens, titles, message, an
 * attached VelmeVikModel and a type. It is a plain class with auto-properties and does not derive
 * from BaseBindableObject.
 */
using Newtonsoft.Json;
using System;
using GalveTor.Base;
using GalveTor.Models.Entities;

namespace GalveTor
{
    public class NotificationData
    {
        public DateTime When { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Message { get; set; }
        public int Badge { get; set; }
        public VelmeVikModel Vdm { get; set; }
        public NotificationTypeEnum NotificationType { get; set; }

        /// <summary>
        /// Badge is not a parameter, so it stays 0 until it is assigned after construction.
        /// </summary>
        public NotificationData(DateTime when,
            string title, string subTitle, string message, VelmeVikModel vdm, NotificationTypeEnum notificationType)
        {
            this.Vdm = vdm;
            NotificationType = notificationType;
            this.When = when;
            this.Title = title;
            this.SubTitle = subTitle;
            this.Message = message;
        }

        /// <summary>
        /// SubTitle and Vdm are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Notification: When={0}, NotificationType={1} Title={2}, Message={3}, Badge={4}]", When, NotificationType, Title, Message, Badge);
        }
    }
}
