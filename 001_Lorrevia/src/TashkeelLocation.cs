/// <summary>
/// Pairs one char with an int position in public, mutable fields.
/// </summary>
internal class TashkeelLocation
{
    public char tashkeel;
    public int position;

    public TashkeelLocation(char tashkeel, int position)
    {
        this.tashkeel = tashkeel;
        this.position = position;
    }
}
