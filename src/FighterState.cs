/*
 * Defines enums for the two player slots, four attack buttons numbered 0 to 3, and fighter states.
 */
namespace YesilcamFighters
{
    public enum PlayerSlot { P1 = 0, P2 = 1 }

    public enum FButton { LightPunch = 0, HeavyPunch = 1, LightKick = 2, HeavyKick = 3 }

    public enum FighterState
    {
        Idle, WalkForward, WalkBack, Crouch, JumpSquat,
        Airborne, Landing, Attack, Hitstun, Blockstun,
        Knockdown, GetUp, KO, Cinematic
    }
}
