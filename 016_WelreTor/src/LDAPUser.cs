/*
 * Holds one directory user's email, full name and key value, plus an Added flag. Callers set the
 * public fields directly; the properties only read them.
 */
namespace WelreTor
{
    internal class LDAPUser
    {
        public string m_Email;
        public string m_FullName;
        public string m_KeyValue;

        public string Email
        {
            get
            {
                return m_Email;
            }
        }

        public string FullName
        {
            get
            {
                return m_FullName;
            }
        }

        public string KeyValue
        {
            get
            {
                return m_KeyValue;
            }
        }

        // m_Added
        public bool Added
        {
            get
            {
                return m_Added;
            }
        }

        /// <summary>
        /// Stays false until a caller sets it.
        /// </summary>
        public bool m_Added = false;

    }
}
