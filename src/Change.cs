/// <summary>
/// A change the player made in the past, which World.Reset applies to the target great power (or to
/// "all" of them) on every replay from 1900.
/// </summary>
public class Change
{
    public string change;
    public float amount;
    public string target;
}
