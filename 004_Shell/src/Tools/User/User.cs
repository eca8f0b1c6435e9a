/*
 * Holds a user's identity and name fields as plain settable properties with no validation, so
 * every string may be null.
 */
using System;

namespace Tools.User
{
    /// <summary>
    /// Defines the <see cref="User" />
    /// </summary>
    internal class User
    {
        /// <summary>
        /// Defaults to Guid.Empty until an Id is assigned.
        /// </summary>
        private Guid _id;
        private string? _username;
        private string? _email;
        private string? _firstname;
        private string? _lastname;
        private string? _fullname;

        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        public string? Username
        {
            get => _username;
            set => _username = value;
        }

        public string? Email
        {
            get => _email;
            set => _email = value;
        }

        public string? Firstname
        {
            get => _firstname;
            set => _firstname = value;
        }

        public string? Lastname
        {
            get => _lastname;
            set => _lastname = value;
        }

        /// <summary>
        /// Stored separately and set on its own; it is not built from Firstname and Lastname, so it
        /// can disagree with them.
        /// </summary>
        public string? FullName
        {
            get => _fullname;
            set => _fullname = value;
        }
    }
}
