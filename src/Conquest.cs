/// <summary>
/// A territory a great power has taken by force; it is integrated once the goods spent suppressing it
/// reach GreatPower.CONVERT_YEARS times its population.
/// </summary>
public class Conquest
{
    public GreatPower greatPower;
    public Territory territory;
    public int goods;
}
