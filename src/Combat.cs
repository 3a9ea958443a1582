/// <summary>
/// The armies of the battle being fought (or replayed) on the map.
/// </summary>
public static class Combat
{
    public static Army Invaders = new Army(ArmyName.Invaders);
    public static Army Defenders = new Army(ArmyName.Defenders);
    public static Army BaseExpansions = new Army(ArmyName.None);
}
