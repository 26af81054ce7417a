using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the item list from the embedded Items.txt.
/// </summary>
public sealed class ItemProvider
{
    /// <summary>
    /// Returns the items of Items.txt, one a line, their two fields split by a tab.
    /// </summary>
    /// <returns>The items.</returns>
    public List<ProviderItem> GetItems()
    {
        List<ProviderItem> items = new List<ProviderItem>();

        using (StreamReader reader = new StreamReader(Utils.GetEmbeddedResource("Items.txt")))
        {
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                string[] fields = line.Split('\t');
                ProviderItem item = new ProviderItem();
                item.width = fields[0];
                item.height = fields[1];
                items.Add(item);
            }
        }

        return items;
    }
}
