/// <summary>
/// The two sides in combat, plus None.
/// </summary>
public enum ArmyName
{
    None,
    Defenders,
    Invaders
}
