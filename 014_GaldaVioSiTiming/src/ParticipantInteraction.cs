/*
 * Lists four participant interaction modes; declaration order gives them values 0 to 3.
 */
namespace GaldaVio.SiTiming
{
    public enum ParticipantInteraction
    {
        Present,
        NotPresent,
        SelfService,
        DripFeeder
    }
}
