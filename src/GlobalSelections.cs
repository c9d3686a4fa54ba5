using System.Collections.Generic;

namespace MelviTor
{
    // Die im Fenster Erweiterungen angehakten Erweiterungen für die laufende Installation.
    public static class GlobalSelections
    {
        public static List<ExtensionEntry> SelectedExtensions { get; set; } = new List<ExtensionEntry>();
    }
}
