/// <summary>
/// Plain data holder for a tile's number, element and special flag.
/// </summary>
public class TileData
{
    public int number;

    public tileElement element;

    public bool isSpecial;
}
