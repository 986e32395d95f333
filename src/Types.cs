/*
 * Declares small enums for hit height, time of day, special effects, match phase, game mode, CPU
 * difficulty and how a round ended.
 */
namespace YesilcamFighters
{
    public enum HitLevel { High, Mid, Low }
    public enum TimeOfDay { Day, Sunset, Night }
    public enum SpecialFx { None, Fire, Electric }
    public enum MatchPhase { Intro, Fighting, RoundOver, DeathBlow, MatchOver, Menu }
    public enum GameMode { VsCpu, Versus, Training }
    public enum CpuDifficulty { Easy, Normal, Hard }
    public enum RoundEndKind { KO, DoubleKO, TimeUp }
}
