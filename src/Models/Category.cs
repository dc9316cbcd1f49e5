/*
 * Data models grouping Id-and-Name items under headed categories, keyed by string in
 * CategoryDictionary.
 */
using System.Collections.Generic;

namespace DreadHunger.Models
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class Category
    {
        public string Header { get; set; }
        /// <summary>
        /// Initialised empty, so items can be appended without first creating the list.
        /// </summary>
        public List<Item> Items { get; set; } = new List<Item>();
    }
    public class CategoryDictionary : Dictionary<string, Category>
    {
    }
}
