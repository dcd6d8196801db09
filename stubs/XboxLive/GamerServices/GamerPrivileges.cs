// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.GamerPrivileges and GamerPrivilegeSetting (Xbox LIVE account privileges, not available here).

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked,
        Everyone,
    }

    /// <summary>
    /// What the profile's account allows; everything is allowed until a test says otherwise.
    /// </summary>
    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
            AllowOnlineSessions = true;
            AllowCommunication = GamerPrivilegeSetting.Everyone;
            AllowPurchaseContent = true;
        }

        public bool AllowOnlineSessions { get; internal set; }

        public GamerPrivilegeSetting AllowCommunication { get; internal set; }

        public bool AllowPurchaseContent { get; internal set; }
    }
}
