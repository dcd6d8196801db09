// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarBone (the console's avatar skeleton, not available here).
// Values are bone indexes into AvatarRenderer.ParentBones and the bone transform lists.

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBone
    {
        BackLower = 1,
        BackUpper = 4,
        Neck = 9,
    }
}
