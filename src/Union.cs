/// <summary>
/// A great power's economic union with an unowned territory; the territory joins the power once the
/// goods invested reach GreatPower.CONVERT_YEARS times its population.
/// </summary>
public class Union
{
    public GreatPower greatPower;
    public Territory territory;
    public int goods;
}
