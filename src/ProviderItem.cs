/// <summary>
/// One entry of the item list: a display size.
/// </summary>
public sealed class ProviderItem
{
    /// <summary>
    /// Width.
    /// </summary>
    public string width;

    /// <summary>
    /// Height.
    /// </summary>
    public string height;
}
