/*
 * Enumerates four live game types, from AnythingGoes through Improv.
 */
namespace Comedy_Night.Live
{
    public enum LiveGameType
    {
        AnythingGoes,
        Adult,
        JokeSongs,
        Improv,
    }
}
