/// <summary>
/// An abstract farm item that yields a FarmResource and defines a per-level experience curve and a
/// level cap.
/// </summary>
public abstract class HarvestItemDefinition : FarmItemDefinition {

    public FarmResource Resource;

    public abstract uint ExperienceFunction(uint currentLevel);
    public abstract uint LevelCap { get; }
}
