/*
 * Pairs a player id with that player's avatar description bytes.
 */
namespace Comedy_Night.Live
{
    class LivePlayer
    {
        public int PlayerId;
        public byte[] AvatarDescription;
    }
}
