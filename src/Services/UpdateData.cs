/*
 * Gives the update manifest its shape for XmlSerializer: an Updates root holding Products, each
 * with a name, version, size, base URL and Items. Element names follow the property names by
 * default.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace wellevia.Services
{
    [System.Serializable]
    [XmlRoot(ElementName = "Updates")]
    public class UpdateData
    {
        public List<Product> Products { get; set; }
    }

    [System.Serializable]
    public class Product
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Size { get; set; }
        public string Url { get; set; }
        public List<Item> Items { get; set; }
    }

    [System.Serializable]
    public class Item
    {
        public string Name { get; set; }
    }
}
