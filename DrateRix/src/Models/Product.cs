/*
 * Plain records for a product tree: a Product nests child Products and Actions, both typed as
 * Product, with an optional numeric LinkType paired with LinkValue; ProductAction keeps a similar
 * shape but names its value LinkTypeValue.
 */
using System.Collections.Generic;

namespace DrateRix.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? LinkType { get; set; }
        public string LinkValue { get; set; }
        public string ImageUrl { get; set; }
        public IEnumerable<Product> Products { get; set; }
        public IEnumerable<Product> Actions { get; set; }
        public string LinkUrl { get; set; }
    }

    public class ProductAction
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? LinkType { get; set; }
        public string LinkTypeValue { get; set; }
    }
}
