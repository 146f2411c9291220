using System;

namespace GalveTor
{
    /// <summary>
    /// Confused push event.
    /// </summary>
    public class ConfusedPushEvent
    {
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:GalveTor.ConfusedPushEvent"/> success.
        /// </summary>
        /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the reg.
        /// </summary>
        /// <value>The reg.</value>
        public string Reg { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.ConfusedPushEvent"/> class.
        /// </summary>
        /// <param name="_success">If set to <c>true</c> success.</param>
        /// <param name="_reg">Reg.</param>
        /// <param name="_id">Identifier.</param>
        /// <param name="_title">Title.</param>
        /// <param name="_message">Message.</param>
        public ConfusedPushEvent(bool _success, string _reg, string _id, string _title, string _message)
        {
            Success = _success;
            Reg = _reg;
            Id = _id;
            Title = _title;
            Message = _message;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ConfusedPushEvent"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:GalveTor.ConfusedPushEvent"/>.</returns>
        public override string ToString()
        {
            return string.Format(
                "[ConfusedPushEvent: Success={0} Reg={1} Id={2} Title={3} Message={4}]",
                Success,
                Reg,
                Id,
                Title,
                Message);
        }
    }
}
