// Stand-in for the host CMS's Sitecore.Security.Accounts.User: users (registered by the host from its data) with roles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Sitecore.Security.Accounts
{
    public class User : IPrincipal, IIdentity
    {
        public const string AnonymousName = "extranet\\Anonymous";
        private static readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly string password;
        private readonly string[] roles;

        private User(string name, string password, bool isAdministrator, string[] roles, bool isAuthenticated)
        {
            this.Name = name;
            this.password = password;
            this.IsAdministrator = isAdministrator;
            this.roles = roles;
            this.IsAuthenticated = isAuthenticated;
        }

        public string Name { get; private set; }

        public bool IsAdministrator { get; private set; }

        public bool IsAuthenticated { get; private set; }

        public string AuthenticationType
        {
            get { return "Basic"; }
        }

        public IIdentity Identity
        {
            get { return this; }
        }

        public static User Create(string name, string password, bool isAdministrator, params string[] roles)
        {
            lock (Users)
            {
                return Users[name] = new User(name, password, isAdministrator, roles, false);
            }
        }

        public static bool Exists(string name)
        {
            lock (Users)
            {
                return Users.ContainsKey(name);
            }
        }

        public static User FromName(string name, bool isAuthenticated)
        {
            User user;
            lock (Users)
            {
                Users.TryGetValue(name, out user);
            }

            return user == null ? new User(name, null, false, new string[0], isAuthenticated) : new User(user.Name, user.password, user.IsAdministrator, user.roles, isAuthenticated);
        }

        public static bool ValidatePassword(string name, string password)
        {
            lock (Users)
            {
                User user;
                return Users.TryGetValue(name, out user) && user.password == password;
            }
        }

        public bool IsInRole(string role)
        {
            // Only the roles passed to Create count in this stub; the real user also counts roles
            // reached through roles in roles.
            return this.roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }
    }
}
