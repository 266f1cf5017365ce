/// <summary>
/// The achievements the game awards.
/// </summary>
public class AchievementInfo
{
    /// <summary>
    /// Members take their values by position, from Rookie at 0 to RememberTheFallen at 19, so
    /// Chapter1 to Chapter5 hold 1 to 5, and inserting a member shifts every later value.
    /// </summary>
    public enum Achievement
    {
        Rookie,
        Chapter1,
        Chapter2,
        Chapter3,
        Chapter4,
        Chapter5,
        LastManStanding,
        BarelyNoticeable,
        HonorableMention,
        ThreeStarGeneral,
        Bravo,
        OneTrickyPony,
        EveryoneIsSpecial,
        ScatterShot,
        Boom,
        TallyHo,
        TheWholeFamily,
        LadysNight,
        WatchMyBack,
        RememberTheFallen
    };
}
