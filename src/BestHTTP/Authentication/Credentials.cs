using System;

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Holds username and password informations.
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Type of the authentication.
        /// </summary>
        public AuthenticationTypes Type { get; private set; }

        /// <summary>
        /// Username.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Password for the username.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// The two-argument form leaves Type as AuthenticationTypes.Unknown.
        /// </summary>
        public Credentials(string userName, string password)
            : this(AuthenticationTypes.Unknown, userName, password)
        {}

        /// <summary>
        /// Values are stored as given, and because the setters are private a Credentials never
        /// changes after construction.
        /// </summary>
        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            this.Type = type;
            this.UserName = userName;
            this.Password = password;
        }
    }
}
