using System;

namespace GaldaVio.Data
{
    /// <summary>
    /// represents a user DB connection to handle multiple access and resources
    /// </summary>
    public class Session
    {
        private Guid id;
        private DateTime expires;

        /// <summary>
        /// which user is logged in
        /// </summary>
        private string username;          

        /// <summary>
        /// indicator is this user has the permission to operate on super admin level or not
        /// </summary>
        private bool superUser;           

        /// <summary>
        /// this contains the user's permission to see data restricted by group
        /// </summary>
        private ISessionFilter filter;    

        /// <summary>
        /// Fields are fixed here; the class exposes no setters, so nothing outside can change them
        /// afterwards.
        /// </summary>
        public Session(TimeSpan sessionLimit, string username, bool superUser, ISessionFilter filter)
        {
            // A fresh Guid per session, so two sessions for the same user never share an ID.
            id = Guid.NewGuid();
            // Expiry uses local time (DateTime.Now), so any comparison against it must use local
            // time too; a negative or zero sessionLimit yields a session already expired.
            expires = DateTime.Now + sessionLimit;
            this.username = username;
            this.superUser = superUser;
            this.filter = filter;
        }

        public Guid ID { get { return id; } }
        public DateTime Expires { get { return expires; } }
        public string Username { get { return username; } }
        public bool SuperUser { get { return superUser; } }
        public ISessionFilter Filter { get { return filter; } }
    }

}
