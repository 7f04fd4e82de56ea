using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using VelteZo;

namespace user
{
    /// <summary>
    /// Tickets the services hand out and take back: system tokens that let one service call
    /// another, and peer-share tickets that stand in links. Each is text encrypted with the
    /// install's key (setting AccessTicketKey), written as hex so that it travels in headers and
    /// query strings as it is.
    /// </summary>
    public static class AccessTicket
    {
        const string SystemPrefix = "SYS";
        const string PeerSharePrefix = "PSH";
        const string IdentityPrefix = "UID";
        const string PartnerPrefix = "PTN";

        static byte[] Key()
        {
            string secret = Utils.GetTallanorSetting("AccessTicketKey");
            if (string.IsNullOrEmpty(secret))
                throw new InvalidOperationException("AccessTicketKey is not set");
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
        }

        /// <summary>
        /// AES with a fresh IV in front of the cipher text. The type is kept for callers that name
        /// one; every type uses the install's key.
        /// </summary>
        public static string Encrypt(string text, int EncryptType)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] all = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(all, 0);
                    cipher.CopyTo(all, aes.IV.Length);
                    return BitConverter.ToString(all).Replace("-", "");
                }
            }
        }

        /// <summary>
        /// Returns null for text that was not made by Encrypt with this install's key.
        /// </summary>
        public static string Decrypt(string text, int EncryptType)
        {
            try
            {
                byte[] all = new byte[text.Length / 2];
                for (int i = 0; i < all.Length; i++)
                    all[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key();
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(all, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(dec.TransformFinalBlock(all, iv.Length, all.Length - iv.Length));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetSystemToken(string Purpose)
        {
            return Encrypt(SystemPrefix + "\n" + Purpose + "\n" + DateTime.UtcNow.Ticks, 1);
        }

        public static bool CheckSystemToken(string Token)
        {
            if (string.IsNullOrEmpty(Token))
                return false;
            string plain = Decrypt(Token, 1);
            return plain != null && plain.StartsWith(SystemPrefix + "\n");
        }

        /// <summary>
        /// The identity token a signed-in user presents (x-glad-token): the user and the ticket's
        /// type, sealed with the install's key.
        /// </summary>
        public static string GetIdentityTicket(int Type, Guid UserId)
        {
            return Encrypt(IdentityPrefix + "\n" + Type + "\n" + UserId + "\n" + DateTime.UtcNow.Ticks, 1);
        }

        /// <summary>
        /// The user an identity token names; no Success (Guid.Empty) for any other text.
        /// </summary>
        public static GuidResult GetUserGuidByIdentityTicket(string Ticket)
        {
            GuidResult r = new GuidResult();
            string plain = string.IsNullOrEmpty(Ticket) ? null : Decrypt(Ticket, 1);
            string[] parts = plain == null ? null : plain.Split('\n');
            r.Success = parts != null && parts.Length == 4 && parts[0] == IdentityPrefix;
            if (r.Success)
            {
                r.Guid = new Guid(parts[2]);
                r.LapseSeconds = int.Parse(parts[1]);
            }
            else
                r.Reason = FAILED_REASON.INVALID_TOKEN.ToString("f");
            return r;
        }

        /// <summary>
        /// A ticket naming a peer-share ACL entry and the time it was issued.
        /// </summary>
        public static string GetPeerShareTicket(Guid AclId, DateTime Issued)
        {
            return Encrypt(PeerSharePrefix + "\n" + AclId + "\n" + Issued.Ticks, 1);
        }

        /// <summary>
        /// The ACL entry a peer-share ticket names, with its issue time; Guid.Empty for a ticket
        /// that is not one.
        /// </summary>
        public static Guid GetShareInfoByTicket(string Ticket, out DateTime Issued)
        {
            Issued = DateTime.MinValue;
            string plain = string.IsNullOrEmpty(Ticket) ? null : Decrypt(Ticket, 1);
            string[] parts = plain == null ? null : plain.Split('\n');
            if (parts == null || parts.Length != 3 || parts[0] != PeerSharePrefix)
                return Guid.Empty;
            Issued = new DateTime(long.Parse(parts[2]));
            return new Guid(parts[1]);
        }

        /// <summary>
        /// The user an identity token names, or null.
        /// </summary>
        public static SingleUser GetUserFromTicker(string Ticket)
        {
            Guid uid = GetUserGuidByIdentityTicket(Ticket).Guid;
            return uid == Guid.Empty ? null : GladUserMgr.GetUserObject(uid);
        }

        /// <summary>
        /// The token a signed-in reseller presents (y-glad-rtoken): the reseller's company.
        /// </summary>
        public static string GetPartnerToken(Guid CompanyId)
        {
            return Encrypt(PartnerPrefix + "\n" + CompanyId + "\n" + DateTime.UtcNow.Ticks, 1);
        }

        /// <summary>The company a partner token (GetPartnerToken) names, else Guid.Empty.</summary>
        public static Guid GetCompanyIdByPartnerToken(string Token)
        {
            string plain = string.IsNullOrEmpty(Token) ? null : Decrypt(Token, 1);
            string[] parts = plain == null ? new string[0] : plain.Split('\n');
            Guid id;
            return parts.Length == 3 && parts[0] == PartnerPrefix && Guid.TryParse(parts[1], out id) ? id : Guid.Empty;
        }
    }
}
