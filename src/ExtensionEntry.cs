namespace MelviTor
{
    // Ein optionaler ext_-Ordner eines Produkts.
    public class ExtensionEntry
    {
        public string OriginalName { get; set; }
        public string DisplayName { get; set; }
    }
}
