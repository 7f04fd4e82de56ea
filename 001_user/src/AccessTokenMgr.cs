namespace user
{
    public static class AccessTokenMgr
    {
        /// <summary>A ticket token is valid while it names an existing, active user.</summary>
        public static bool IsValidTicketToken(string Token)
        {
            GuidResult r = AccessTicket.GetUserGuidByIdentityTicket(Token);
            if (!r.Success)
                return false;
            SingleUser u = GladUserMgr.GetUserObject(r.Guid);
            return u != null && u.IsActivated && !u.IsDeleted;
        }
    }
}
