/// <summary>
/// One entry of the item list: a display size.
/// </summary>
public sealed class ProviderItem
{
    /// <summary>
    /// Width.
    /// </summary>
    public string aey;

    /// <summary>
    /// Height.
    /// </summary>
    public string aez;
}
