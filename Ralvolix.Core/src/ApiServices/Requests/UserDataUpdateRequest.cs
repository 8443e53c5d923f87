namespace Ralvolix.Core.ApiServices.Requests
{
    /// <summary>
    /// Sends profile text fields together with the consent and notification flags.
    /// </summary>
    public class UserDataUpdateRequest
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// Flags that are never set are sent as null, which leaves them as they are.
        /// </summary>
        public bool? AppEulaStatus { get; set; }
        public bool? AppPrivacyStatus { get; set; }
        public bool? EmailNotifications { get; set; }
        public bool? PushNotifications { get; set; }
    }
}
