// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException (Xbox LIVE account privileges, not available here).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
    }
}
