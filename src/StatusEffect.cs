/// <summary>
/// A creature's condition; Normal comes first so a new Entity starts Normal, the rest follow the
/// order of Entity.StatusColor.
/// </summary>
public enum StatusEffect
{
    Normal,
    Blinded,
    Bloodied,
    Confused,
    Dazed,
    Dazzled,
    Disabled,
    Entangled,
    Fatigued,
    Helpless,
    KnockedDown,
    Paralyzed,
    Poisoned,
    Prone,
    Stunned,
    Unconscious
}
