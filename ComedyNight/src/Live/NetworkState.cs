/*
 * Names network message kinds: face animation, avatar data and placement, head movement,
 * microphones, animation, kicking.
 */
namespace Comedy_Night.Live
{
    public enum NetworkState
    {
        sendFaceAnimation,
        sendAvatarDescription,
        avatarPlacement,
        avatarPlacementToAll,
        sendAvatarPosition,
        HeadMovement,
        turnCrowdMicsOn,
        animation,
        kickPlayer
    }
}
