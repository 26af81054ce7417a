/// <summary>
/// Stand-in for the program's encoded string table. The program kept its texts encoded, and
/// they stay hidden: every id resolves to the token "STR_" followed by the id.
/// </summary>
public sealed class EncodedStringTable
{
    /// <summary>
    /// Returns the token that stands for the text of the given id.
    /// </summary>
    /// <param name="id">The text's id.</param>
    /// <returns>"STR_" followed by the id.</returns>
    public static string ResolveString(int id)
    {
        return "STR_" + id;
    }
}
