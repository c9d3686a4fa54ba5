using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using MelviTor.Properties;

namespace MelviTor
{
    public partial class Erweiterungen : Form
    {
        private readonly Product product;

        public Erweiterungen(Product product)
        {
            InitializeComponent();
            this.product = product;
            // Ohne Auswahl (oder anders geschlossen) bleibt nichts von einem früheren Produkt stehen.
            GlobalSelections.SelectedExtensions = new List<ExtensionEntry>();
            Load += Erweiterungen_Load;
            weiterButton.Click += weiterButton_Click;
        }

        private async void Erweiterungen_Load(object sender, EventArgs e)
        {
            List<ExtensionEntry> extensions = new List<ExtensionEntry>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var formData = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("apiToken", Main.apiKey),
                        new KeyValuePair<string, string>("dir", "/RAM/" + product.RAM_folder)
                    });

                    HttpResponseMessage response = await client.PostAsync(Settings.Default.ServerUrl + "/RAM/API/list_files.php", formData);
                    if (response.IsSuccessStatusCode)
                    {
                        JsonData jsonData = JsonSerializer.Deserialize<JsonData>(await response.Content.ReadAsStringAsync());
                        extensions = jsonData.Entries
                            .Where(entry => entry.IsDirectory)
                            .Select(entry => Path.GetFileName(entry.Path))
                            .Where(name => name.StartsWith("ext_"))
                            .Distinct()
                            .Select(name => new ExtensionEntry { OriginalName = name, DisplayName = name.Substring("ext_".Length) })
                            .ToList();
                    }
                }
            }
            catch (Exception)
            {
            }

            if (extensions.Count == 0)
            {
                Close();
                return;
            }

            erweiterungenListBox.Items.AddRange(extensions.ToArray());
        }

        private void weiterButton_Click(object sender, EventArgs e)
        {
            GlobalSelections.SelectedExtensions = erweiterungenListBox.CheckedItems.Cast<ExtensionEntry>().ToList();
            Close();
        }
    }
}
