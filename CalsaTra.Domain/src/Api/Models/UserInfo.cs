namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// Profile of the signed-in user: identifier, e-mail, and whether the terms must be shown.
    /// </summary>
    public class UserInfo
    {
        public UserInfo()
        {
        }

        /// <summary>
        /// Only the identifier and e-mail are kept from the profile.
        /// </summary>
        public UserInfo(string userId, string email, string displayEmail, string maskedEmail, string fullName,
            string avatarLarge, string avatarSmall, object info)
        {
            Identifier = userId;
            Email = email;
        }

        public string Identifier { get; set; }
        /// <summary>
        /// Null when the server sends no email.
        /// </summary>
        public string Email { get; set; }
        public bool ShowTos { get; set; }
    }
}
