namespace YesilcamFighters
{
    /// <summary>Three hurtbox bands.</summary>
    public enum HurtZone { Head, Body, Legs }
}
