using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelviTor
{
    // Antwort von list_files.php, gelesen mit System.Text.Json.
    public class JsonData
    {
        [JsonPropertyName("ftpRoot")]
        public string FtpRoot { get; set; }

        [JsonPropertyName("entries")]
        public List<FileEntry> Entries { get; set; }
    }

    public class FileEntry
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("isDirectory")]
        public bool IsDirectory { get; set; }
    }
}
