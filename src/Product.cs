namespace MelviTor
{
    // Ein Produkt aus getProducts.php ("data"), gelesen mit Newtonsoft (ToObject).
    public class Product
    {
        public string title { get; set; }
        public string RAM_folder { get; set; }
        public string RAM_provider { get; set; }
        public string RAM_typ { get; set; }
        public string image { get; set; }
        public bool purchased { get; set; }
    }
}
