/*
 * Lists add-on products from a server, shows which ones are installed or outdated according to a
 * local RAM.json, and installs a chosen version by downloading its files into the local game
 * directory. Every LoadFolders call first runs the app version check, then GetProductData, then
 * one RAM.json lookup and one version listing per product. Selecting a list entry fills the info
 * panel and sets the mode of btnDownload through its text: Kaufen, Installieren, Erneut
 * Installieren or Abbrechen. btnDownload_Click uses that mode to run a license dialog, an
 * extension dialog, a series of DownloadFolder calls and a RAM.json update. The steps share
 * selectedProduct, cancellationTokenSource, BlockFolders and the static localBasePath, so the
 * order in which these fields are set matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Security.Claims;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using MelviTor.Properties;
using System.Threading;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace MelviTor
{
    public partial class Main : Form
    {
        /// <summary>
        /// Created fresh by btnDownload_Click right before the first download of an install, and
        /// cancelled when the button reads Abbrechen. ProcessSelectedExtensions reads its Token
        /// directly, so it must only run after this field has been assigned for the current
        /// install.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Game root directory, read from settings once when the type is first used. It is the base
        /// for RAM.json, Assets and Content\Routes. btnChangePath_Click changes it and then
        /// restarts the process, so a running instance never works with two different roots.
        /// </summary>
        private static string localBasePath = MelviTor.Properties.Settings.Default.LocalBasePath;
        /// <summary>
        /// Built once from ServerUrl when the type is first used, so a later change to the
        /// ServerUrl setting reaches this URL only after a restart. Every other endpoint is built
        /// at call time.
        /// </summary>
        private static readonly string ApiUrl = Settings.Default.ServerUrl + "/RAM/API/getProducts.php";
        /// <summary>
        /// Sent as the apiToken or api_key field to the listing, installer-list and upload
        /// endpoints. Version checks, product data and single-file downloads send the JWT from
        /// settings instead.
        /// </summary>
        public const string apiKey = "YOUR_API_KEY";
        /// <summary>
        /// Shown in versionLabel and sent to checkVersion.php as currentVersion, so the server's
        /// answer about updates depends on this value.
        /// </summary>
        public static string currentVersion = "1.0.4";
        /// <summary>
        /// Set to true once an update has been found. LoadFolders then leaves listBoxFolders empty.
        /// Nothing in this class sets it back to false.
        /// </summary>
        private bool BlockFolders = false;
        /// <summary>
        /// The product behind the current list selection, matched by title. It is overwritten with
        /// freshly fetched data when an install starts. The manual double-click handler builds its
        /// server path from this field, and the field stays null until a title has matched.
        /// </summary>
        private Product selectedProduct;
        /// <summary>
        /// When false, MSG writes nothing and the console is cleared between install stages. When
        /// true, MSG output appears with a "DEBUG: " prefix and the clearing is skipped.
        /// </summary>
        private bool DEBUG = false;

        /// <summary>
        /// Result of the server version check. Every error path returns UpdateAvailable false with
        /// LatestVersion null, so callers only act when the server said yes.
        /// </summary>
        public class VersionCheckResult
        {
            public bool UpdateAvailable { get; set; }
            public string LatestVersion { get; set; } = string.Empty;
        }

        private Dictionary<string, bool> folderComparisonResults = new Dictionary<string, bool>();

        /// <summary>
        /// Item type for listBoxFolders. listBoxFolders_DrawItem reads its properties by name to
        /// choose the text colour, and Title already carries the ✅ or ↑ prefix that other handlers
        /// strip before matching products.
        /// </summary>
        public class FolderItem
        {
            /// <summary>
            /// True only when the add-on appears in RAM.json and is not outdated. An outdated
            /// install therefore has IsInstalled false and IsOutdated true.
            /// </summary>
            public bool IsInstalled { get; set; }
            public bool IsPurchased { get; set; }
            public bool IsOutdated { get; set; }
            /// <summary>
            /// Display text including any status marker. It is not the raw product title.
            /// </summary>
            public string Title { get; set; } = string.Empty;
        }

        /// <summary>
        /// Finishes the designer setup, wires the handlers the designer file does not attach, and
        /// starts the first load. LoadFolders is not awaited: the constructor returns at its first
        /// await and the list fills in later on the UI thread.
        /// </summary>
        public Main()
        {
            // Hover handlers restore normalColor on MouseLeave. That colour must equal the
            // designer BackColor of the button, or the button keeps a different colour after the
            // first hover.
            void ApplyHoverEffect(Button button, Color normalColor, Color hoverColor)
            {
                button.MouseEnter += (s, e) => button.BackColor = hoverColor;
                button.MouseLeave += (s, e) => button.BackColor = normalColor;
            }
            InitializeComponent();

            // Maximum is set per transfer in DownloadFolder, one unit per file, so only Minimum
            // and Step are fixed here.
            progressBar1.Minimum = 0;
            progressBar1.Step = 1;
            // The designer text "0%" is cleared so that the label only shows something while a
            // download is reporting progress.
            labelProgress.Text = "";
            listBoxConsole.KeyDown += new System.Windows.Forms.KeyEventHandler(listBoxConsole_KeyDown);
            listBoxFolders.SelectedIndexChanged += listBoxFolders_SelectedIndexChanged;
            btnChangePath.Click += btnChangePath_Click;
            logout.Click += logout_Click;
            versionLabel.Text = currentVersion;

            // Hover-Effekt anwenden
            ApplyHoverEffect(btnListFolders, Color.FromArgb(30, 30, 30), Color.FromArgb(50, 50, 50));
            ApplyHoverEffect(btnDownload, Color.FromArgb(30, 30, 30), Color.FromArgb(50, 50, 50));
            ApplyHoverEffect(btnChangePath, Color.FromArgb(30, 30, 30), Color.FromArgb(50, 50, 50));
            ApplyHoverEffect(logout, Color.FromArgb(30, 30, 30), Color.FromArgb(50, 50, 50));

            // Any exception from the load is caught and shown inside LoadFolders itself, so
            // dropping the returned Task here does not lose errors silently.
            LoadFolders();
        }

        /// <summary>
        /// Lets the user pick the game executable and accepts its directory only if that directory
        /// contains an Assets folder, a Content folder and LogMate.exe. On success the path is
        /// persisted and the application restarts so the static fields are rebuilt from settings.
        /// </summary>
        private void btnChangePath_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Wählen Sie die Railworks.exe aus";
                openFileDialog.Filter = "EXE-Dateien|Railworks.exe";
                // Opens at the path currently in use, which is still the one read at startup.
                openFileDialog.InitialDirectory = localBasePath; // zeigt auf alten Wert

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The executable's parent directory becomes the new root, not the executable
                    // path itself.
                    string selectedPath = Path.GetDirectoryName(openFileDialog.FileName);

                    // Prüfen, ob es wirklich das TSC-Verzeichnis ist (z. B. durch Dateiexistenz prüfen)
                    if (Directory.Exists(Path.Combine(selectedPath, "Assets")) &&
                        Directory.Exists(Path.Combine(selectedPath, "Content")) &&
                        File.Exists(Path.Combine(selectedPath, "LogMate.exe")))
                    {
                        // Updated in memory as well, although the restart below rebuilds it from
                        // the saved settings anyway.
                        localBasePath = selectedPath;

                        // Speichern für spätere Sitzungen
                        Settings.Default.LocalBasePath = localBasePath;
                        Settings.Default.Save();

                        MessageBox.Show("Neuer Pfad gespeichert: " + localBasePath, "Pfad geändert", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // Restart launches a new instance, and Environment.Exit ends this one at
                        // once, so no code after this point runs, including the disposal of the
                        // dialog.
                        Application.Restart(); // Programm NEU STARTEN
                        Environment.Exit(0); // Aktuelle Instanz beenden
                    }
                    else
                    {
                        MessageBox.Show("Bitte das Railworks / Train Simulator Classic Verzeichnis wählen.", "Ungültiger Pfad", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Runs at the start of every LoadFolders call, so it also runs after a manual refresh and
        /// after logging in again. When an update is reported, the folder list is blocked and the
        /// installer download begins. That download ends the app if it can start an .msi file.
        /// </summary>
        private async Task CheckAppVersionOnStartup()
        {
            var result = await CheckIfVersionIsUpToDateAsync(currentVersion);
            if (result.UpdateAvailable)
            {
                SafeAddToListBox(listBoxConsole, $"❗ Es ist eine neue Version verfügbar: {result.LatestVersion}. Installationsprogramm wird automatisch heruntergeladen!");
                MessageBox.Show($"Eine neue Version ({result.LatestVersion}) ist verfügbar! Installationsprogramm wird automatisch heruntergeladen.",
                                "Update verfügbar", MessageBoxButtons.OK, MessageBoxIcon.Information);

                BlockFolders = true;
                
                // Automatischer Download starten!
                await DownloadAndRunInstallerAsync(result.LatestVersion);
            }
            else
            {
                SafeAddToListBox(listBoxConsole, "✅ Du verwendest die aktuellste Version.");
            }
        }



        /// <summary>
        /// Posts currentVersion together with the JWT, sent both as a Bearer header and as the
        /// apiToken form field, to checkVersion.php and reads updateAvailable and latestVersion
        /// from the JSON reply. Any failure returns an UpdateAvailable false result instead of
        /// throwing, so startup continues without an update.
        /// </summary>
        private async Task<VersionCheckResult> CheckIfVersionIsUpToDateAsync(string currentVersion)
        {
            try
            {
                string jwtToken = Settings.Default.jwtToken;
                MSG(listBoxConsole, $"Debug: JWT Token: {(string.IsNullOrEmpty(jwtToken) ? "Missing" : $"Present (Length: {jwtToken.Length})")}");
                // With no stored token no request is made and the result reports no update.
                if (string.IsNullOrEmpty(jwtToken))
                {
                    MSG(listBoxConsole, "Fehler: Kein JWT-Token verfügbar. Bitte erneut anmelden.");
                    return new VersionCheckResult { UpdateAvailable = false, LatestVersion = null };
                }

                using (var client = new HttpClient())
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/checkVersion.php";
                    MSG(listBoxConsole, $"Debug: Sending POST to {url}, currentVersion: {currentVersion}");

                    client.DefaultRequestHeaders.Add("Authorization", $"Bearer {jwtToken}");
                    client.DefaultRequestHeaders.Add("Accept", "application/json");

                    var formData = new FormUrlEncodedContent(new[]
                    {
                new KeyValuePair<string, string>("apiToken", jwtToken),
                new KeyValuePair<string, string>("currentVersion", currentVersion)
            });

                    MSG(listBoxConsole, $"Debug: Request Body: currentVersion={currentVersion}");
                    HttpResponseMessage response = await client.PostAsync(url, formData);
                    string responseContent = await response.Content.ReadAsStringAsync();
                    MSG(listBoxConsole, $"Debug: HTTP Status: {response.StatusCode}, Response Length: {responseContent.Length}, Response: {responseContent}");

                    // An error body is expected to look like {"error":"..."}. If the body is not
                    // JSON or has no error key, the exception lands in the inner catch and the raw
                    // body is logged instead.
                    if (!response.IsSuccessStatusCode)
                    {
                        try
                        {
                            var errorData = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseContent);
                            MSG(listBoxConsole, $"Fehler: {errorData["error"]}");
                        }
                        catch
                        {
                            MSG(listBoxConsole, $"Fehler: Konnte Fehlermeldung nicht parsen: {responseContent}");
                        }
                        return new VersionCheckResult { UpdateAvailable = false, LatestVersion = null };
                    }

                    // Properties are read one by one. A missing property keeps its default, and a
                    // property of the wrong type, such as "updateAvailable":"yes", makes
                    // GetBoolean throw into the outer catch, which reports no update.
                    var root = JsonDocument.Parse(responseContent).RootElement;

                    bool updateAvailable = false;
                    string latestVersion = null;

                    // Example: a reply of {"updateAvailable":true,"latestVersion":"1.0.5"} yields
                    // UpdateAvailable true with LatestVersion "1.0.5". A reply of
                    // {"updateAvailable":true} alone yields true with null, and
                    // DownloadAndRunInstallerAsync then stops at its empty-version check.
                    if (root.TryGetProperty("updateAvailable", out var updateProp))
                    {
                        updateAvailable = updateProp.GetBoolean();
                        MSG(listBoxConsole, $"Debug: updateAvailable: {updateAvailable}");
                    }

                    if (root.TryGetProperty("latestVersion", out var versionProp))
                    {
                        latestVersion = versionProp.GetString();
                        MSG(listBoxConsole, $"Debug: latestVersion: {latestVersion}");
                    }

                    // Validierung
                    if (latestVersion == null)
                    {
                        // Only logs. The result still carries whatever updateAvailable said.
                        MSG(listBoxConsole, "Fehler: Antwort konnte nicht ausgewertet werden (keine Version).");
                    }

                    return new VersionCheckResult
                    {
                        UpdateAvailable = updateAvailable,
                        LatestVersion = latestVersion
                    };
                }
            }
            catch (HttpRequestException ex)
            {
                MSG(listBoxConsole, $"Netzwerkfehler beim Versionsvergleich: {ex.Message}, StackTrace: {ex.StackTrace}");
                return new VersionCheckResult { UpdateAvailable = false, LatestVersion = null };
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"Fehler beim Versionsvergleich: {ex.Message}, StackTrace: {ex.StackTrace}");
                return new VersionCheckResult { UpdateAvailable = false, LatestVersion = null };
            }
        }

        // INSTALLPROGRAM HERUNTERLADEN.
        private async Task DownloadAndRunInstallerAsync(string latestVersion)
        {
            // Asks listInstaller.php for the file names of the given installer version, downloads
            // each file into the temp folder, and starts the first downloaded .msi through the
            // shell before exiting the application. Any exception is logged and the app keeps
            // running.
            try
            {
                if (string.IsNullOrEmpty(latestVersion))
                {
                    MSG(listBoxConsole, "❌ Keine gültige Versionsnummer zum Herunterladen.");
                    return;
                }

                using (HttpClient client = new HttpClient())
                {
                    // This holds the URL of the listing endpoint, not a folder.
                    string folderPath = Settings.Default.ServerUrl + "/RAM/API/listInstaller.php";

                    var formData = new FormUrlEncodedContent(new[]
                    {
            new KeyValuePair<string, string>("apiToken", apiKey),
            new KeyValuePair<string, string>("version", latestVersion)
        });

                    HttpResponseMessage listResponse = await client.PostAsync(folderPath, formData);

                    if (!listResponse.IsSuccessStatusCode)
                    {
                        MSG(listBoxConsole, $"❌ Fehler beim Abrufen der Datei: {listResponse.StatusCode}");
                        return;
                    }

                    var jsonResponse = await listResponse.Content.ReadAsStringAsync();

                    var json = JsonDocument.Parse(jsonResponse);
                    var root = json.RootElement;

                    // "files" must be a JSON array of strings. A non-string element makes
                    // GetString throw, which ends the whole method in the catch block.
                    if (root.TryGetProperty("files", out var filesElement) && filesElement.ValueKind != JsonValueKind.Null)
                    {
                        var files = filesElement.EnumerateArray().ToList();

                        if (files.Count == 0)
                        {
                            MSG(listBoxConsole, "❌ Keine Dateien im Ordner.");
                            return;
                        }

                        var downloadedFiles = new List<string>(); // Liste zur Speicherung der neu heruntergeladenen Dateien

                        foreach (var file in files)
                        {
                            // The name comes from the server and is used both in the download URL
                            // and as the local file name.
                            string fileName = file.GetString(); // Nur der Dateiname ohne führenden Pfad

                            string fileUrl = $"{Settings.Default.ServerUrl}/RAM/Installer/{latestVersion}/{fileName}";
                            string tempFilePath = Path.Combine(Path.GetTempPath(), fileName); // Speichern im Temp-Ordner

                            // Names that resolve outside the temp folder after Path.Combine and
                            // normalisation are skipped. Example: "..\setup.msi" resolves to the
                            // parent of the temp folder, fails the check and is not downloaded.
                            if (!IsPathInsideFolder(Path.GetTempPath(), tempFilePath))
                            {
                                MSG(listBoxConsole, $"❌ Ungültiger Dateiname: {fileName}");
                                continue;
                            }

                            MSG(listBoxConsole, $"📥 Lade Datei herunter: {fileUrl}");

                            // One failed file ends the whole run. Files saved earlier stay in temp
                            // and no installer is started.
                            HttpResponseMessage downloadResponse = await client.GetAsync(fileUrl);
                            if (!downloadResponse.IsSuccessStatusCode)
                            {
                                MSG(listBoxConsole, $"❌ Fehler beim Herunterladen der Datei: {fileName}, Status: {downloadResponse.StatusCode}");
                                return;
                            }

                            // Datei speichern
                            using (var fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                // FileMode.Create overwrites a same-named file left in temp by an
                                // earlier run.
                                await downloadResponse.Content.CopyToAsync(fs);
                            }

                            // Only files from this run are collected, so an older .msi lying in
                            // temp is never picked up.
                            downloadedFiles.Add(tempFilePath); // Pfad zur Liste hinzufügen
                            MSG(listBoxConsole, $"✅ Datei gespeichert: {tempFilePath}");
                        }

                        // Nur die neu heruntergeladenen Dateien prüfen
                        var installerFile = downloadedFiles.FirstOrDefault(file => file.EndsWith(".msi", StringComparison.OrdinalIgnoreCase));

                        // The first .msi in server listing order is chosen, matched
                        // case-insensitively, so "Setup.MSI" qualifies.
                        if (installerFile != null)
                        {
                            MSG(listBoxConsole, $"🚀 Starte Installer: {installerFile}");

                            // UseShellExecute must be true because an .msi is not an executable
                            // image and has to be opened through its file association.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = installerFile, // Nur die neu heruntergeladene Datei ausführen
                                UseShellExecute = true
                            });

                            // Anwendung sofort beenden, um die Datei nicht mehr zu blockieren
                            Application.Exit();
                        }
                        else
                        {
                            MSG(listBoxConsole, "❌ Keine .exe-Datei gefunden, um sie auszuführen.");
                        }
                    }
                    else
                    {
                        MSG(listBoxConsole, "❌ Die 'files' Eigenschaft im JSON ist null.");
                    }
                }
            }
            catch (Exception exception)
            {
                MSG(listBoxConsole, $"❌ Fehler beim Herunterladen oder Ausführen des Installers: {exception.Message}");
            }
        }

        /// <summary>
        /// Clears the stored login and shows the login dialog again. See logout_settings.
        /// </summary>
        private void logout_Click(object sender, EventArgs e)
        {
            MSG(listBoxConsole, $"Debug: Initiating logout");
            logout_settings();
        }

        /// <summary>
        /// Clears the stored login values and saves them, hides this form and shows the Auth dialog
        /// modally. OK marks the user as logged in again, reloads the list and shows the form. Any
        /// other result exits the application. GetProductData also calls this when it has no token
        /// or the server rejects the request.
        /// </summary>
        private void logout_settings()
        {
            Settings.Default.customerID = 0;
            Settings.Default.userGroup = "";
            Settings.Default.isLoggedIn = false;
            Settings.Default.jwtToken = "";

            // Saved before the dialog opens, so the cleared login persists even if the user closes
            // the dialog and the app exits.
            Settings.Default.Save(); // Einstellungen speichern

            this.Hide(); // Hauptformular ausblenden

            Auth authForm = new Auth();
            // ShowDialog blocks this handler until the dialog closes. The LoadFolders call after
            // it is not awaited.
            if (authForm.ShowDialog() == DialogResult.OK)
            {
                Settings.Default.isLoggedIn = true;
                Settings.Default.Save();
                LoadFolders();
                this.Show();
            }
            else
            {
                Application.Exit();
            }
        }


        /// <summary>
        /// Ctrl+C copies the text of the selected console line. Without a selection nothing
        /// happens.
        /// </summary>
        private void listBoxConsole_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                if (listBoxConsole.SelectedItem != null)
                {
                    Clipboard.SetText(listBoxConsole.SelectedItem.ToString());
                }
            }
        }
        /// <summary>
        /// Sets the mode of btnDownload from the purchase and install flags, then looks up the full
        /// product by cleaned title and fills the image, version list and manual list. The product
        /// list is fetched from the server again on every selection. As an async void handler it
        /// must catch everything itself, or an exception would reach the UI thread unhandled.
        /// </summary>
        private async void listBoxFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Holen Sie das ausgewählte FolderItem direkt
                var selectedFolderItem = listBoxFolders.SelectedItem as FolderItem;
                if (selectedFolderItem != null)
                {
                    bool isPurchased = selectedFolderItem.IsPurchased;
                    bool isInstalled = selectedFolderItem.IsInstalled;

                    // ButtonDownload-Logik basierend auf isPurchased und isInstalled
                    if (!isPurchased)
                    {
                        // Version and manual controls are hidden for products not bought, and the
                        // button becomes a shop link.
                        flowLayoutPanel1.Visible = false; // Kein purchased, kein flowLayoutPanel1
                        // The text is only written when it changes. btnDownload_Click decides what
                        // to do by comparing exactly these strings, so they must match there.
                        if (btnDownload.Text != "Kaufen")
                        {
                            btnDownload.Text = "Kaufen";
                        }
                    }
                    else
                    {
                        flowLayoutPanel1.Visible = true; // purchased, flowLayoutPanel1 sichtbar
                        if (!isInstalled) // purchased, nicht installiert
                        {
                            if (btnDownload.Text != "Installieren")
                            {
                                btnDownload.Text = "Installieren";
                            }
                        }
                        else // purchased, Installiert
                        {
                            if (btnDownload.Text != "Erneut Installieren")
                            {
                                btnDownload.Text = "Erneut Installieren";
                            }
                        }
                    }

                    // Bereinigung für Produkt-Suche
                    string selectedTitle = selectedFolderItem.Title.Replace("✅", "").Replace("↑", "").Replace("✓", "").TrimStart();

                    // GetProductData returns an empty list on any failure. In that case no title
                    // matches and the not-found message below appears.
                    var productData = await GetProductData();
                    // Exact title match. Example: "✅ Foo Line" loses its ✅, leaving " Foo Line",
                    // and TrimStart gives "Foo Line".
                    selectedProduct = productData.FirstOrDefault(p => p.title == selectedTitle);

                    if (selectedProduct != null)
                    {
                        // The group box caption shows the title without a status marker.
                        groupBoxInfo.Text = selectedProduct.title ?? ""; // oder string.Empty
                        // The image file name comes from the product record. A failed load leaves
                        // the previous product's picture in place, because LoadImageIntoPictureBox
                        // ignores errors.
                        string imageUrl = $"{Settings.Default.ServerUrl}/shop/images/products/{selectedProduct.image}";
                        await LoadImageIntoPictureBox(imageUrl);
                        // Looks in the data folder first and falls back to route_data when that
                        // has no versions.
                        var versions = await GetVersionsFromDataFolder(selectedProduct);
                        // The whole info panel, install button included, is only visible when at
                        // least one version exists. That keeps btnDownload_Click from running
                        // without a selectable version.
                        if (versions != null && versions.Any())
                        {
                            comboBoxVersions.Items.Clear();
                            comboBoxVersions.Items.AddRange(versions.ToArray());
                            // Index 0 is the installed version when RAM.json names one that the
                            // server still lists, otherwise the highest numbered version.
                            comboBoxVersions.SelectedIndex = 0;
                            groupBoxInfo.Visible = true;
                        }
                        else
                        {
                            // Selection is cleared before the items, so no stale version stays
                            // selected.
                            comboBoxVersions.SelectedIndex = -1;
                            comboBoxVersions.Items.Clear();
                            groupBoxInfo.Visible = false;
                        }

                        // An empty list after an error is treated the same as a product with no
                        // manuals.
                        var manuals = await GetFilesFromManualsFolder(selectedProduct);
                        if (manuals != null && manuals.Any())
                        {
                            listBoxManuals.Items.Clear();
                            listBoxManuals.Items.AddRange(manuals.ToArray());
                        }
                        else
                        {
                            listBoxManuals.Items.Clear();
                        }
                    }
                    else
                    {
                        // Also reached when the server list could not be loaded, since an empty
                        // list matches no title.
                        MessageBox.Show($"Produkt mit Titel '{selectedTitle}' wurde nicht gefunden.", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Kein gültiges Element ausgewählt.");
                }
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show($"Netzwerkfehler beim Abrufen der Produktdaten: {ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ein Fehler ist aufgetreten: {ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Downloads the image bytes and shows them zoomed in pictureBox1. A non-success status, an
        /// empty body or any exception, including undecodable bytes, leaves the current picture
        /// unchanged without a message.
        /// </summary>
        private async Task LoadImageIntoPictureBox(string imageUrl)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(imageUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        byte[] imageBytes = await response.Content.ReadAsByteArrayAsync();

                        if (imageBytes.Length > 0)
                        {
                            // Der Stream bleibt offen, solange das Bild lebt: GDI+ liest beim Zeichnen daraus.
                            pictureBox1.Image = Image.FromStream(new MemoryStream(imageBytes));
                            // Zoom keeps the aspect ratio inside the box.
                            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Downloads the double-clicked manual and opens it. The server path is built from
        /// selectedProduct, so this depends on the selection handler having matched a product
        /// first.
        /// </summary>
        private async void listBoxManuals_DoubleClick(object sender, EventArgs e)
        {
            if (listBoxManuals.SelectedItem == null) return;

            try
            {
                string selectedManual = listBoxManuals.SelectedItem.ToString();
                // Example: RAM_folder "X" and manual "guide.pdf" give "/RAM/X/manuals/guide.pdf".
                string ftpFilePath = @"/RAM/" + selectedProduct.RAM_folder + "/manuals/" + selectedManual;

                using (var cts = new CancellationTokenSource())
                {
                    // The token source is local and never cancelled, so the download runs to
                    // completion or failure.
                    await DownloadAndOpenManual(ftpFilePath, cts.Token);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler beim Öffnen des Handbuchs: {ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // DOKUMENTE-Sektion
        private async Task<List<string>> GetFilesFromManualsFolder(Product selectedProduct)
        {
            // Asks list_files.php for the product's manuals directory and returns the file names
            // of its non-directory entries. Every error is sent to MSG and the partly filled or
            // empty list is returned, so callers never see an exception.
            List<string> manuals = new List<string>();
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/list_files.php";
                    string manualsPath = $"/RAM/{selectedProduct.RAM_folder}/manuals";

                    var formData = new FormUrlEncodedContent(new[]
                    {
            new KeyValuePair<string, string>("apiToken", apiKey),
            new KeyValuePair<string, string>("dir", manualsPath)
        });

                    using (HttpResponseMessage response = await client.PostAsync(url, formData))
                    {
                        // A non-success status throws HttpRequestException, which the catch below
                        // turns into an empty result.
                        response.EnsureSuccessStatusCode();

                        string responseBody = await response.Content.ReadAsStringAsync();
                        JsonData jsonData = JsonSerializer.Deserialize<JsonData>(responseBody);

                        if (jsonData?.Entries != null)
                        {
                            // Path.GetFileName keeps only the last segment. Example:
                            // "/RAM/X/manuals/guide.pdf" becomes "guide.pdf", which is later
                            // appended back to the manuals path on double-click.
                            manuals.AddRange(jsonData.Entries
                                .Where(entry => !entry.IsDirectory)
                                .Select(entry => Path.GetFileName(entry.Path)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"❌ Fehler beim Abrufen der Manuals: {ex.Message}");
            }

            return manuals;
        }

        /// <summary>
        /// Saves the file under an "Addon Manuals" folder in the user's Documents, overwriting an
        /// earlier copy of the same name, and opens it with the program associated with its
        /// extension.
        /// </summary>
        private async Task DownloadAndOpenManual(string ftpFilePath, CancellationToken cancellationToken)
        {
            // Only the file name of the remote path is kept, so manuals of different products with
            // the same name overwrite each other locally.
            string localFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Addon Manuals", Path.GetFileName(ftpFilePath));
            // Verzeichnis erstellen, falls nicht vorhanden
            Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));

            // Datei herunterladen
            await DownloadFile(ftpFilePath, localFilePath, cancellationToken);

            // PDF öffnen
            Process.Start(new ProcessStartInfo(localFilePath)
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Returns the installable versions of a product: numbered folders under
        /// /RAM/&lt;folder&gt;/data, or under /RAM/&lt;folder&gt;/route_data when data has none. A
        /// local function does the listing, filtering and ordering. Errors are only logged and
        /// yield an empty list.
        /// </summary>
        private async Task<List<string>> GetVersionsFromDataFolder(Product selectedProduct)
        {
            List<string> versions = new List<string>();
            try
            {

                // LoadFolders and the selection handler both pass products through here. A null
                // product yields an empty list, not an exception.
                if (selectedProduct == null)
                {
                    MSG(listBoxConsole, "Kein Produkt ausgewählt.");
                    return versions;
                }
                // Pfad zum Unterordner (z. B. FTP-Verzeichnis des Produkts)
                string productFolderPath = @"/RAM/" + selectedProduct.RAM_folder + "/data";
                // Asset and scenario products keep their versions under data. Route products may
                // only have route_data.
                versions = await GetVersionsFromFolderAsync(productFolderPath);
                if (versions.Count == 0)
                {
                    string productFolderPathRoute = @"/RAM/" + selectedProduct.RAM_folder + "/route_data";
                    versions = await GetVersionsFromFolderAsync(productFolderPathRoute);
                }
                // Both listings empty: the product has no offerable version and the caller hides
                // or skips it.
                if (versions.Count == 0)
                {
                    MSG(listBoxConsole, $"Keine Versionen von {selectedProduct.title} gefunden.");
                }
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"Fehler beim Abrufen der Versionen: {ex.Message}");
            }
            return versions;

            // Lists one server directory and turns its subdirectory names into an ordered version
            // list, putting the version recorded in RAM.json first when it is still available.
            async Task<List<string>> GetVersionsFromFolderAsync(string ftpPath)
            {
                List<string> availableVersions = new List<string>();

                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        string url = Settings.Default.ServerUrl + "/RAM/API/list_files.php";

                        var formData = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("apiToken", apiKey),
                            new KeyValuePair<string, string>("dir", ftpPath)
                        });

                        HttpResponseMessage response = await client.PostAsync(url, formData);

                        // The thrown exception is caught by this function's own catch, so a failed
                        // listing also ends as an empty list.
                        if (!response.IsSuccessStatusCode)
                        {
                            string errorResponse = await response.Content.ReadAsStringAsync();
                            throw new Exception($"Fehler beim Abrufen der Versionen: {response.StatusCode} - {errorResponse}");
                        }

                        string apiResponse = await response.Content.ReadAsStringAsync();
                        JsonData jsonData = JsonSerializer.Deserialize<JsonData>(apiResponse);

                        if (jsonData?.Entries != null)
                        {
                            // Prüfen, ob Testversionen sichtbar sein dürfen
                            string userGroup = Settings.Default.userGroup;
                            // userGroup is a semicolon-separated list of ids, and only an exact
                            // "15" or "16" counts. Example: "3;15" gives true, "150" gives false.
                            // The filter below then keeps a folder named exactly "Test" for those
                            // users. Any other folder survives only if Version.TryParse accepts
                            // it, which needs two to four numeric parts, so "1.0" passes but "1"
                            // or "v1.0" is dropped.
                            bool showTest = !string.IsNullOrEmpty(userGroup) &&
                                             userGroup.Split(';').Any(id => id == "15" || id == "16");


                            // Verzeichnisse filtern und Versionen extrahieren
                            var allVersions = jsonData.Entries
                                .Where(entry => entry.IsDirectory)
                                .Select(entry => Path.GetFileName(entry.Path))
                                .Where(name => Version.TryParse(name, out _) || (showTest && name == "Test"))
                                .ToList();

                            // Version of this product recorded in the local RAM.json. It stays
                            // null if the file, the entry or valid JSON is missing.
                            string ramJsonVersion = null;

                            // RAM.json lesen
                            string jsonPath = Path.Combine(localBasePath, "RAM.json");
                            if (File.Exists(jsonPath))
                            {
                                try
                                {
                                    var jsonContent = File.ReadAllText(jsonPath);
                                    // Only JSON syntax errors are caught here. An IO error reading
                                    // the file reaches the outer catch and empties the whole
                                    // version list.
                                    var ramEntries = JsonSerializer.Deserialize<List<RamEntry>>(jsonContent);

                                    // Entries are matched by RAM_folder, the same key
                                    // btnDownload_Click writes.
                                    var matchingEntry = ramEntries?.FirstOrDefault(entry => entry.RAM_folder == selectedProduct.RAM_folder);
                                    if (matchingEntry != null)
                                    {
                                        ramJsonVersion = matchingEntry.Version;
                                    }

                                }
                                catch (System.Text.Json.JsonException ex)
                                {
                                    MSG(listBoxConsole, $"Fehler beim Parsen von RAM.json: {ex.Message}");
                                }
                            }

                            MSG(listBoxConsole, $"{selectedProduct.RAM_folder} ➤ RAM.json: {ramJsonVersion}");






                            // Wenn eine installierte Version vorhanden ist, diese an erste Stelle setzen
                            if (!string.IsNullOrEmpty(ramJsonVersion) && allVersions.Contains(ramJsonVersion))
                            {
                                // An den Anfang stellen, die restlichen bleiben wie gehabt
                                availableVersions.Add(ramJsonVersion);

                                // Alle anderen versionierten Ordner als Liste behandeln
                                allVersions.Remove(ramJsonVersion); // Vorher aus der Liste raus

                                // Weitere Versionen einfügen – z. B. nach Versionstyp sortiert
                                availableVersions.AddRange(allVersions
                                    .Where(name => Version.TryParse(name, out _))
                                    .OrderByDescending(name => new Version(name)));

                                // Installed case. Example: folders "1.2", "1.10" and "Test" with
                                // RAM.json naming "1.2" give [1.2, 1.10, Test]: the installed
                                // version first, the rest numerically descending, then non-numeric
                                // names alphabetically.
                                availableVersions.AddRange(allVersions
                                    .Where(name => !Version.TryParse(name, out _)) // "test", "debug"
                                    .OrderBy(name => name)
                                    .ToList());
                            }
                            else
                            {
                                // Nach Typ aufteilen: Version-Ordner und alles andere
                                availableVersions.AddRange(allVersions
                                    .Where(name => Version.TryParse(name, out _))
                                    .OrderByDescending(name => new Version(name)));

                                // Case with no installed version or one no longer listed. The same
                                // folders give [1.10, 1.2, Test], because new Version compares
                                // numerically and 10 > 2 in the minor part.
                                availableVersions.AddRange(allVersions
                                    .Where(name => !Version.TryParse(name, out _)) // "test", "debug"
                                    .OrderBy(name => name)
                                    .ToList());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MSG(listBoxConsole, $"Fehler beim Abrufen der Version: {ex.Message}");
                }

                return availableVersions;
            }
        }

        /// <summary>
        /// Uses the button text as its mode. Kaufen opens the shop page, Abbrechen cancels the
        /// running install, and any other text runs an install. An install downloads the
        /// copy-protection folder, then route data and/or assets depending on RAM_typ, then any
        /// selected extensions, and finally records the version in RAM.json.
        /// </summary>
        private async void btnDownload_Click(object sender, EventArgs e)
        {
            // The shop URL opens through the shell, so the default browser handles it.
            if (btnDownload.Text == "Kaufen")
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = Settings.Default.ServerUrl + "/shop/", // URL Ihres Shops
                    UseShellExecute = true // Öffnet im Standardbrowser
                });
                return;
            }
            else if (btnDownload.Text == "Abbrechen")
            {
                // Only signals cancellation. The install already running in an earlier invocation
                // of this handler notices it and ends through its own catch and finally blocks.
                cancellationTokenSource?.Cancel(); // Abbruch anfordern
                return;
            }

            // FolderItem aus ListBox holen
            var folderItem = listBoxFolders.SelectedItem as FolderItem;
            if (folderItem == null)
            {
                MessageBox.Show("Bitte wählen Sie ein Addon aus.");
                return;
            }

            // Titel und Installationsstatus bereinigen
            string selectedTitle = folderItem.Title.Replace("✅", "").Replace("↑", "").Replace("✓", "").TrimStart();

            // Versionsauswahl prüfen
            if (!(comboBoxVersions.SelectedItem is string version) || string.IsNullOrWhiteSpace(version))
            {
                MessageBox.Show("Bitte wählen Sie eine Version aus.");
                return;
            }

            // Remembers the pre-click mode so the label can be restored after a refused license or
            // a failed install.
            bool isInstall = btnDownload.Text != "Erneut Installieren";

            // Konsole vor Download löschen
            if (DEBUG != true)
                listBoxConsole.Items.Clear();

            // Lizenzdialog anzeigen
            using (Lizenz rbAgreementForm = new Lizenz())
            {
                // The dialog is modal. Only its Accepted flag decides whether the install
                // continues.
                rbAgreementForm.ShowDialog();
                if (!rbAgreementForm.Accepted)
                {
                    MessageBox.Show("Sie müssen die Lizenzbedingungen akzeptieren, um fortzufahren.");
                    // The label goes back to what it read before the click, so a later click
                    // offers the same action again.
                    btnDownload.Text = isInstall ? "Installieren" : "Erneut Installieren";
                    return;
                }
            }

            // Produktdaten frisch laden
            var productData = await GetProductData();
            // A new lookup by cleaned title. When nothing matches, selectedProduct is null and the
            // first use of its RAM_folder below throws inside the try block, so the failure is
            // reported as an install error.
            selectedProduct = productData.FirstOrDefault(p => p.title == selectedTitle);

            // Erweiterungsdialog anzeigen
            using (Erweiterungen extensionForm = new Erweiterungen(selectedProduct))
            {
                // The extensions installed later are read from
                // GlobalSelections.SelectedExtensions, not from this dialog object.
                extensionForm.ShowDialog();
            }

            // Wenn die Beschriftung auf "Installieren" oder "Erneut Installieren" gesetzt ist, handelt es sich um einen Installationsvorgang.
            if (btnDownload.Text == "Installieren" || btnDownload.Text == "Erneut Installieren")
            {
                // Wenn es eine Neuinstallation ist, z. B. bei "Erneut installieren", setzen wir isInstall auf false
                if (btnDownload.Text == "Erneut Installieren")
                {
                    // From here on, a click on the same button reads Abbrechen and cancels instead
                    // of starting a second install.
                    isInstall = false;
                }
                // Setze den Button-Text auf "Abbrechen", damit der Nutzer den Vorgang anhalten kann.
                btnDownload.Text = "Abbrechen";
            }


            try
            {

                // Konsole vor Download löschen
                listBoxConsole.Items.Clear();

                // Server layout for a product: /RAM/<RAM_folder>/ with subfolders copyprotection,
                // data/<version> and route_data/<version>.
                string selectedItemToDownload = selectedProduct.RAM_folder;
                string ftpFolderPath = @"/RAM/" + selectedItemToDownload;
                string localFolderPath = localBasePath;

                // Zielverzeichnisse
                string localAssetsPath = Path.Combine(localFolderPath, "Assets", selectedProduct.RAM_provider);

                // 1. Assets / Szenarien laden -> rekursiv über API
                string ftpDataPath = ftpFolderPath + "/data/" + version + @"/";
                // Example: RAM_folder "X" and version "1.2" give the asset source
                // "/RAM/X/data/1.2/" and the listing path "/RAM/X/data/1.2/ftp_listing.json".
                // Assets go to <root>\Assets\<RAM_provider>.
                string jsonPathAssets = ftpFolderPath + "/data/" + version + @"/ftp_listing.json"; // Liste aller hochgeladenen Dateien

                // 2. Route-Daten herunterladen -> rekursiv über API
                string localRoutesPath = Path.Combine(localFolderPath, "Content", "Routes");
                // Route files from "/RAM/X/route_data/1.2/" go to <root>\Content\Routes, and the
                // relative paths under the version folder decide the route subfolders.
                string ftpRouteDataPath = ftpFolderPath + "/route_data/" + version + @"/";
                string jsonPathRoute = ftpRouteDataPath + "ftp_listing.json"; // Liste aller hochgeladenen Dateien

                // Created before the first DownloadFolder call, because both the downloads and
                // ProcessSelectedExtensions take their token from this field.
                cancellationTokenSource = new CancellationTokenSource();

                listBoxConsole.Items.Add($"Installation {selectedProduct.title} in Version {version} gestartet...");

                // zuerst den copyprotection Ordner herunterladen
                string copyProtectPath = "/RAM/" + selectedItemToDownload + "/copyprotection/";
                string copyProtectPathJSON = copyProtectPath + "ftp_listing.json";
                // Copy-protection files are installed first for every product type, directly into
                // the game root.
                await DownloadFolder(copyProtectPath, localFolderPath, cancellationTokenSource.Token, copyProtectPathJSON);

                if (DEBUG != true)
                    listBoxConsole.Items.Clear();

                // Routes installs route_data and then, through the check below, assets. Scenarios
                // installs route_data only. Any other type installs assets only.
                if (selectedProduct.RAM_typ == "Routes")
                {
                    // Route-Daten laden
                    SafeAddToListBox(listBoxConsole, "Strecke wird installiert...");
                    MSG(listBoxConsole, "ftpRouteDataPath " + ftpRouteDataPath);
                    MSG(listBoxConsole, "localRoutesPath " + localRoutesPath);
                    await DownloadFolder(ftpRouteDataPath, localRoutesPath, cancellationTokenSource.Token, jsonPathRoute);
                    if (DEBUG != true)
                        listBoxConsole.Items.Clear();
                }

                if (selectedProduct.RAM_typ == "Scenarios")
                {
                    // Route-Daten laden
                    SafeAddToListBox(listBoxConsole, "Szenarios werden installiert...");
                    await DownloadFolder(ftpRouteDataPath, localRoutesPath, cancellationTokenSource.Token, jsonPathRoute);
                }
                // Everything but Scenarios gets the data folder, so Routes reaches this block
                // after its route data.
                if (selectedProduct.RAM_typ != "Scenarios")
                {
                    // Assets laden
                    SafeAddToListBox(listBoxConsole, "Assets werden installiert...");
                    await DownloadFolder(ftpDataPath, localAssetsPath, cancellationTokenSource.Token, jsonPathAssets);
                    if (DEBUG != true)
                        listBoxConsole.Items.Clear();
                }

                // 5. Erweiterungen behandeln
                await ProcessSelectedExtensions(GlobalSelections.SelectedExtensions, ftpFolderPath, version, localAssetsPath, localRoutesPath);


                // Per-file tasks in DownloadFolder and the extension loop absorb cancellation
                // without throwing. This check makes a cancelled install end in the catch block,
                // so RAM.json is not updated for it.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // JSON aktualisieren (optional, falls versiontracking nötig)
                string jsonPath = Path.Combine(localFolderPath, "RAM.json");
                // Shape of one RAM.json record. RamEntry reads the same two keys back.
                var newEntry = new Dictionary<string, string>
        {
            {"RAM_folder", selectedProduct.RAM_folder },
            {"Version",    version }
        };

                var entries = new List<Dictionary<string, string>>();
                if (File.Exists(jsonPath))
                {
                    var existingJson = await File.ReadAllTextAsync(jsonPath, cancellationTokenSource.Token);
                    // Existing records are kept. A file holding JSON null becomes an empty list
                    // and is rewritten with only this product.
                    entries = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(existingJson) ?? new List<Dictionary<string, string>>();
                }

                // Any record without a RAM_folder key makes the indexer throw, and the install is
                // then reported as failed after all files were copied.
                var existingEntry = entries.FirstOrDefault(e => e["RAM_folder"] == selectedProduct.RAM_folder);
                if (existingEntry != null)
                {
                    // A reinstall or version change updates the record in place. Example: an entry
                    // of {"RAM_folder":"X","Version":"1.1"} installed at 1.2 becomes "1.2", and no
                    // duplicate record is added.
                    existingEntry["Version"] = version;
                }
                else
                {
                    entries.Add(newEntry);
                }

                // The whole list is rewritten indented. The write also honours cancellation.
                string updatedJson = JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true });
                await File.WriteAllTextAsync(jsonPath, updatedJson, cancellationTokenSource.Token);

                MessageBox.Show($"Installation für {selectedProduct.title} (Version {version}) abgeschlossen!", "Installation");
                listBoxConsole.Items.Add($"✅ Installation für '{selectedProduct.title}' (Version {version}) abgeschlossen!");
                // Rebuilds the list so the new ✅ marker appears. This also runs the app version
                // check again.
                await LoadFolders();
            }
            catch (Exception ex)
            {
                // A cancellation also lands here, with the OperationCanceledException message as
                // the error text.
                if (DEBUG != true)
                    listBoxConsole.Items.Clear();

                SafeAddToListBox(listBoxConsole, $"❌ Fehler bei der Installation: {ex.Message}");
                // Restores the pre-install mode, so the button no longer reads Abbrechen.
                btnDownload.Text = isInstall ? "Installieren" : "Erneut Installieren";
            }
            finally
            {
                // Only the success path still shows Abbrechen at this point. After a completed
                // install the product counts as installed, so the label switches to the reinstall
                // mode.
                if (btnDownload.Text == "Abbrechen")
                    btnDownload.Text = "Erneut Installieren";
            }
        }

        /// <summary>
        /// Installs each selected extension from its own subfolder, named OriginalName, in both the
        /// data and the route_data version folders, into the asset and route targets respectively.
        /// A failure in either half is logged and the loop moves on, so one extension cannot stop
        /// the others or the RAM.json update. It uses cancellationTokenSource, so it must run after
        /// btnDownload_Click has created that.
        /// </summary>
        public async Task ProcessSelectedExtensions(List<ExtensionEntry> selectedExtensions, string ftpFolderPath, string version, string localAssetsPath, string localRoutesPath)
        {
            foreach (ExtensionEntry ext in selectedExtensions)
            {
                // Example: extension "ext_A" for product X version 1.2 reads
                // "/RAM/X/data/1.2/ext_A/" and "/RAM/X/route_data/1.2/ext_A/". A product missing
                // one of them produces an empty listing there, which DownloadFolder reports as a
                // warning only.
                string folderPath = $"{ftpFolderPath}/data/{version}/{ext.OriginalName}/";
                string jsonPath = folderPath + "ftp_listing.json";

                SafeAddToListBox(listBoxConsole, $"🔧 Erweiterung wird installiert: {ext.DisplayName}...");
                try
                {
                    await DownloadFolder(folderPath, localAssetsPath, cancellationTokenSource.Token, jsonPath);
                }
                catch (Exception ex)
                {
                    SafeAddToListBox(listBoxConsole, $"❌ Fehler bei der Erweiterung {ext.DisplayName}: {ex.Message}");
                }
                folderPath = $"{ftpFolderPath}/route_data/{version}/{ext.OriginalName}/";
                jsonPath = folderPath + "ftp_listing.json";

                SafeAddToListBox(listBoxConsole, $"🔧 Erweiterung wird installiert: {ext.DisplayName}...");
                try
                {
                    await DownloadFolder(folderPath, localRoutesPath, cancellationTokenSource.Token, jsonPath);
                }
                catch (Exception ex)
                {
                    SafeAddToListBox(listBoxConsole, $"❌ Fehler bei der Erweiterung {ext.DisplayName}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Gets a file listing for ftpPath, from download.php or else from ListFtpFilesRecursive,
        /// and downloads its files into localPath with at most two transfers at a time and up to
        /// three attempts per file. Progress counts finished files. Any failure hides the progress
        /// bar and is rethrown to the install step that called it.
        /// </summary>
        private async Task DownloadFolder(string ftpPath, string localPath, CancellationToken cancellationToken, string jsonInputPath)
        {
            try
            {
                // The target root exists even when the listing turns out empty.
                Directory.CreateDirectory(localPath);
                MSG(listBoxConsole, "📁 Lade Daten vom Server...");

                List<(string Path, bool IsDirectory)> allEntries;

                try
                {
                    using (var client = new HttpClient())
                    {
                        string url = Settings.Default.ServerUrl + "/RAM/API/download.php";

                        var formData = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("apiToken", apiKey),
                            new KeyValuePair<string, string>("file", ftpPath)
                        });

                        HttpResponseMessage response = await client.PostAsync(url, formData, cancellationToken);

                        if (response.IsSuccessStatusCode)
                        {
                            string jsonResponse = await response.Content.ReadAsStringAsync();
                            var jsonData = JsonSerializer.Deserialize<JsonData>(jsonResponse);

                            // A reply without entries throws a NullReferenceException here, which
                            // the catch below treats like a failed request and answers with the
                            // fallback listing.
                            allEntries = jsonData.Entries.Select(e => (e.Path, e.IsDirectory)).ToList();
                            MSG(listBoxConsole, $"📜 JSON geladen: {allEntries.Count} Einträge aus {jsonInputPath}");
                        }
                        else
                        {
                            // Fallback when the endpoint answers with an error status.
                            allEntries = await ListFtpFilesRecursive(ftpPath, jsonInputPath); // Falls JSON-Datei nicht existiert, rekursiv alle Einträge (ohne ftp_listing.json) abrufen
                        }
                    }
                }
                catch
                {
                    // Any exception from the first attempt, including cancellation during the
                    // request, leads to the fallback listing. An exception thrown by the fallback
                    // in the else branch above also ends here, so the listing can be tried twice.
                    allEntries = await ListFtpFilesRecursive(ftpPath, jsonInputPath); // Fehler beim Abruf? -> rekursiv abrufen
                }


                // Filtere nur reine Dateien aus der Liste (kein Verzeichnis)
                var files = allEntries
                    .Where(e => !e.IsDirectory)
                    .ToList();

                // An empty listing returns without an exception, so the caller goes on with its
                // next folder. That is how a product without route_data passes the route step.
                if (files.Count == 0)
                {
                    MSG(listBoxConsole, $"⚠️ Keine Dateien gefunden in: {ftpPath}");
                    return;
                }

                // Fortschrittsanzeige starten
                progressBar1.Invoke((Action)(() =>
                {
                    // Runs on the UI thread. Maximum equals the file count, and every finished,
                    // failed or cancelled file adds exactly one.
                    progressBar1.Value = 0;
                    progressBar1.Maximum = files.Count;
                    progressBar1.Visible = true;
                    MSG(listBoxConsole, "✅ Download startet...");
                }));

                // The semaphore is acquired in this loop before each task starts and released in
                // the task's finally block, so at most two DownloadFile calls run at once and the
                // loop waits for a free slot.
                int maxParallel = 2;
                var semaphore = new SemaphoreSlim(maxParallel);
                var downloadTasks = new List<Task>();

                foreach (var (remoteFile, _) in files)
                {
                    // Replace removes every occurrence of ftpPath, not only a leading one.
                    // Example: ftpPath "/RAM/X/data/1.2/" and remote "/RAM/X/data/1.2/Foo/a.bin"
                    // leave "Foo/a.bin", which Path.Combine places under localPath\Foo.
                    string relativePath = remoteFile.Replace(ftpPath ?? "", "");
                    string localFilePath = Path.Combine(localPath, relativePath);

                    // Entries whose combined path leaves localPath, for example through "..\"
                    // segments, are skipped and not counted in the progress.
                    if (!IsPathInsideFolder(localPath, localFilePath))
                    {
                        MSG(listBoxConsole, $"❌ Ungültiger Dateipfad: {remoteFile}");
                        continue;
                    }

                    // A cancellation while waiting throws here, ends the loop and reaches the
                    // outer catch. Tasks already started are not awaited in that case.
                    await semaphore.WaitAsync(cancellationToken);

                    // The file's directory is created on this thread before the task starts.
                    // DownloadFile creates it again before writing.
                    Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));

                    downloadTasks.Add(Task.Run(async () =>
                    {
                        // Example: two failures and then success produce two log lines and about
                        // four seconds of delay. A third failure rethrows, so the task faults and
                        // Task.WhenAll below throws.
                        const int maxRetries = 3;
                        int attempt = 0;
                        bool success = false;

                        try
                        {
                            // Cancellation ends the loop quietly between attempts, so the file
                            // simply stays missing without an exception.
                            while (!success && attempt < maxRetries && !cancellationToken.IsCancellationRequested)
                            {
                                attempt++;

                                try
                                {
                                    await DownloadFile(remoteFile, localFilePath, cancellationToken);
                                    success = true;
                                }
                                catch (Exception ex)
                                {
                                    MSG(listBoxConsole, $"❌ Fehler bei Datei: {remoteFile} (Versuch {attempt}) → {ex.Message}");
                                    if (attempt == maxRetries)
                                        throw;
                                    // A cancellation during this delay throws
                                    // OperationCanceledException, which the catch below absorbs.
                                    await Task.Delay(2000, cancellationToken);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is logged per file and does not fault the task. The
                            // install step notices it later through its own token check.
                            MSG(listBoxConsole, $"⚠️ Download abgebrochen für: {remoteFile}");
                        }
                        finally
                        {
                            // Runs for success, failure and cancellation alike, so the slot is
                            // always released and the bar always advances.
                            semaphore.Release();
                            progressBar1.Invoke(new Action(() =>
                            {
                                // Guards against passing Maximum, which ProgressBar would reject
                                // with an exception.
                                if (progressBar1.Value < progressBar1.Maximum)
                                    progressBar1.Value++;
                                // Example: 1 of 3 files done gives 33.33…, formatted as "33%".
                                labelProgress.Text = ((progressBar1.Value / (double)progressBar1.Maximum) * 100).ToString("F0") + "%";
                            }));
                        }

                    }));
                }


                // Completes only after every started task has finished. The first faulted task's
                // exception is rethrown here.
                await Task.WhenAll(downloadTasks);
                progressBar1.Invoke((Action)(() => progressBar1.Visible = false));
                labelProgress.Text = "";
                MSG(listBoxConsole, "🎉 Download abgeschlossen");
            }
            catch (Exception ex)
            {
                // The bar and label are reset before rethrowing, so a failed stage leaves no stale
                // progress for the next one.
                MSG(listBoxConsole, $"❌ Fehler in DownloadFolder: {ex.Message}");
                progressBar1.Invoke((Action)(() => progressBar1.Visible = false));
                labelProgress.Text = "";
                throw;
            }
        }




































        /// <summary>
        /// Downloads one file by posting the JWT and the server path to download.php and streaming
        /// the reply into localPath, overwriting what is there. Non-success replies become
        /// exceptions carrying the server's error text. Every failure is logged and rethrown, so
        /// DownloadFolder's retry loop sees it.
        /// </summary>
        private async Task DownloadFile(string remotePath, string localPath, CancellationToken cancellationToken)
        {
            try
            {
                string jwtToken = Settings.Default.jwtToken;
                // Without a token every attempt throws at once, so DownloadFolder logs three
                // failures for each file.
                if (string.IsNullOrEmpty(jwtToken))
                {
                    throw new Exception("Kein JWT-Token verfügbar. Bitte erneut anmelden.");
                }

                using (var client = new HttpClient())
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/download.php";
                    client.DefaultRequestHeaders.Add("Accept", "application/octet-stream");

                    var formData = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("apiToken", jwtToken),
                        new KeyValuePair<string, string>("file", remotePath)
                    });

                    HttpResponseMessage response = await client.PostAsync(url, formData, cancellationToken);
                    // The body is read before the status check so that an error reply can be
                    // parsed for its message. The same buffered content is copied to disk further
                    // below.
                    string responseContent = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        try
                        {
                            // A JSON body without an "error" key throws KeyNotFoundException,
                            // which escapes this inner catch and reaches the generic catch at the
                            // bottom of the method.
                            var errorData = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseContent);
                            throw new Exception($"Fehler beim Herunterladen von {remotePath}: {response.StatusCode} - {errorData["error"]}");
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                            throw new Exception($"Fehler beim Herunterladen von {remotePath}: {response.StatusCode} - {responseContent}");
                        }
                    }

                    // Creates any missing parent folders, so callers may pass paths several levels
                    // deep.
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Copies in 80 KiB blocks and stops with OperationCanceledException when
                        // the token fires. The file may be left partly written.
                        await contentStream.CopyToAsync(fileStream, 81920, cancellationToken);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                MSG(listBoxConsole,$"Netzwerkfehler beim Herunterladen von {remotePath}: {ex.Message}, StackTrace: {ex.StackTrace}");
                // Network errors are wrapped, so callers see a plain Exception with the original
                // kept as InnerException.
                throw new Exception($"Fehler beim Herunterladen von {remotePath}: {ex.Message}", ex);
            }
            catch (Exception ex)

            {
                MSG(listBoxConsole,$"Fehler beim Herunterladen von {remotePath}: {ex.Message}, StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Gets a directory listing for ftpPath from list_files.php with a single request, drops
        /// JSON files and ext_ entries, and uploads the raw listing to upload.php under
        /// jsonFtpPath. Only errors other than HttpRequestException are swallowed, and those still
        /// return what was collected. The progress bar shows the entry count briefly and is hidden
        /// in finally.
        /// </summary>
        private async Task<List<(string Path, bool IsDirectory)>> ListFtpFilesRecursive(string ftpPath, string jsonFtpPath)
        {
            var allEntries = new List<(string, bool)>();

            try
            {

                // JSON-Liste vom Server abrufen

                using (var client = new HttpClient())
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/list_files.php"; // Dateien und Verzeichnisse auflisten
                    string apiPath = ftpPath.Replace($"{ftpPath}/RAM", "");
                    var formData = new FormUrlEncodedContent(new[]
                    {
                new KeyValuePair<string, string>("apiToken", apiKey),
                new KeyValuePair<string, string>("dir", apiPath)
            });

                    HttpResponseMessage response = await client.PostAsync(url, formData);

                    if (!response.IsSuccessStatusCode)
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Fehler beim Abrufen der Dateiliste: {response.StatusCode} - {errorResponse}");
                    }

                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonData = JsonSerializer.Deserialize<JsonData>(jsonResponse);
                    // Example: for ftpPath "/RAM/X/data/1.2/" an entry
                    // "/RAM/X/data/1.2/ext_A/b.bin" is dropped, but for ftpPath
                    // "/RAM/X/data/1.2/ext_A/" it is kept. Entries ending in .json, including
                    // ftp_listing.json itself, are always dropped.
                    allEntries = jsonData.Entries
                        .Where(e => !e.Path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) &&
                                    (!e.Path.Contains("/ext_", StringComparison.OrdinalIgnoreCase) || ftpPath.Contains("/ext_", StringComparison.OrdinalIgnoreCase)))
                        .Select(e => (e.Path, e.IsDirectory))
                        .ToList();

                    // Runs after allEntries is assigned. UploadJsonToApi wraps its failures in a
                    // plain Exception, so the filter below catches them and the listing is still
                    // returned.
                    await UploadJsonToApi(jsonFtpPath, jsonResponse, CancellationToken.None);

                }
                // Maximum here is the entry count of the listing. DownloadFolder sets it again to
                // its own file count before the transfers start.
                progressBar1.Invoke((Action)(() =>
                {
                    progressBar1.Value = 0;
                    progressBar1.Maximum = allEntries.Count;
                    progressBar1.Visible = true;
                    MSG(listBoxConsole, $"✅ Auflistung abgeschlossen: {allEntries.Count} Einträge gefunden.");
                }));

            }
            catch (Exception ex) when (!(ex is HttpRequestException)) // Netzwerkfehler gehen an die Installation
            {
                MSG(listBoxConsole, $"❌ Fehler beim rekursiven Auflisten: {ex.Message}");
            }
            finally
            {
                // Keeps the completion message and bar visible for half a second before hiding
                // them. This runs on both success and failure.
                await Task.Delay(500);
                progressBar1.Invoke((Action)(() => progressBar1.Visible = false));
                labelProgress.Text = "";
            }

            return allEntries;
        }

        private async Task DeleteFirstSubfolderAsync(string ftpPath, string localBasePath)
        {
            try
            {
                string firstFolder = await GetFirstFolderAsync(ftpPath);

                if (!string.IsNullOrEmpty(firstFolder))
                {
                    string folderToDelete = Path.Combine(localBasePath, firstFolder);
                    if (Directory.Exists(folderToDelete))
                    {
                        // Fortschrittsbalken vorbereiten
                        progressBar1.Invoke((Action)(() =>
                        {
                            progressBar1.Visible = true;
                            progressBar1.Value = 0;
                            progressBar1.Maximum = 100;
                        }));

                        // Fortschritt visualisieren
                        for (int i = 0; i <= 90; i++)
                        {
                            progressBar1.Invoke((Action)(() =>
                            {
                                progressBar1.Value = i;
                                labelProgress.Text = i.ToString() + "%";
                            }));
                            await Task.Delay(10);
                        }

                        // Unterordner löschen
                        Directory.Delete(folderToDelete, true);

                        // Fortschritt auf 100% setzen
                        progressBar1.Invoke((Action)(() =>
                        {
                            progressBar1.Value = 100;
                            labelProgress.Text = "100%";
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"⚠️ Fehler beim Löschen des ersten Unterordners: {ex.Message}");
            }
            finally
            {
                progressBar1.Invoke((Action)(() => progressBar1.Visible = false));
            }
        }

        /// <summary>
        /// Sends jsonContent as a multipart form with three parts: json_data carrying the JSON,
        /// api_key carrying apiKey and file carrying the target path. Every failure, including a
        /// non-success status, leaves as a plain Exception naming jsonPath.
        /// </summary>
        private async Task UploadJsonToApi(string jsonPath, string jsonContent, 
            CancellationToken cancellationToken)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/upload.php";

                    var content = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json");
                    var multipartContent = new MultipartFormDataContent
                    {
                        { content, "json_data" },
                        { new StringContent(apiKey), "api_key" },
                        { new StringContent(jsonPath), "file" }
                    };

                    HttpResponseMessage response = await client.PostAsync(url, multipartContent, cancellationToken);

                    if (!response.IsSuccessStatusCode)
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Fehler beim Hochladen der JSON-Datei nach {jsonPath}: {response.StatusCode} - {errorResponse}");
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapper also turns HttpRequestException into a plain Exception, which
                // matters to the exception filter in ListFtpFilesRecursive.
                throw new Exception($"Fehler beim Hochladen der JSON-Datei nach {jsonPath}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Reloads the list and runs the version check again. LoadFolders catches its own errors,
        /// which this async void handler requires.
        /// </summary>
        private async void btnListFolders_Click(object sender, EventArgs e)
        {
            await LoadFolders();
        }

        /// <summary>
        /// Posts {"apiToken":"&lt;jwt&gt;"} as JSON to getProducts.php and expects
        /// {"status":"success","data":[...]}. Every failure returns an empty list and never throws.
        /// A missing token or a non-success status in the body starts the logout and login flow,
        /// which hides the form until the user logs in again.
        /// </summary>
        public async Task<List<Product>> GetProductData()
        {
            try
            {
                string apiToken = Settings.Default.jwtToken; // Abrufen des JWT-Tokens

                MSG(listBoxConsole, $"Debug: JWT Token: {(string.IsNullOrEmpty(apiToken) ? "Missing" : $"Present (Length: {apiToken.Length})")}");
                if (string.IsNullOrEmpty(apiToken))
                {
                    MSG(listBoxConsole, "Fehler: Kein JWT-Token verfügbar. Abmelden und erneute Anmeldung erforderlich.");
                    logout_settings(); // Abmelden und erneute Anmeldung erforderlich.
                    // logout_settings sets isLoggedIn to true only when the dialog returns OK, so
                    // the flag stands in for the dialog result.
                    var result = Settings.Default.isLoggedIn ? DialogResult.OK : DialogResult.Cancel; // Ergebnis der Anmeldung in logout_settings
                    MSG(listBoxConsole, $"Debug: Auth form result: {result}");
                    if (result == DialogResult.OK)
                    {
                        // The token is read again after the login dialog. If it is still empty, an
                        // empty list comes back without a request.
                        apiToken = Settings.Default.jwtToken;
                        if (string.IsNullOrEmpty(apiToken))
                        {
                            return new List<Product>();
                        }
                    }
                    else
                    {
                        MSG(listBoxConsole, "Fehler: Anmeldung abgebrochen oder fehlgeschlagen.");
                        return new List<Product>();
                    }
                }

                using (HttpClient client = new HttpClient())
                {
                    MSG(listBoxConsole, $"Debug: Sending POST to {ApiUrl}");
                    client.DefaultRequestHeaders.Add("Accept", "application/json");

                    // The anonymous type serialises with its property name, giving
                    // {"apiToken":"..."}.
                    var jsonData = new { apiToken };
                    string jsonString = JsonConvert.SerializeObject(jsonData);
                    var content = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");
                    // The logged request body shows asterisks instead of the token.
                    MSG(listBoxConsole, "Debug: Request Body: {\"apiToken\":\"***\"}");

                    HttpResponseMessage response = await client.PostAsync(ApiUrl, content);

                    string responseContent = await response.Content.ReadAsStringAsync();
                    MSG(listBoxConsole, $"Debug: HTTP Status: {response.StatusCode}, Response Length: {responseContent.Length}, Response: {responseContent}");

                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {

                            // Prüfe die JSON-Antwort vor der Deserialisierung
                            var jsonObject = JObject.Parse(responseContent);
                            MSG(listBoxConsole, $"Debug: Parsed JSON: {jsonObject.ToString()}");

                            // Both a "success" status and a data member are required. Anything
                            // else, such as {"status":"error","message":"expired"}, logs the
                            // message and triggers the login flow below.
                            if (jsonObject["status"]?.ToString() == "success" && jsonObject["data"] != null)
                            {
                                try
                                {
                                    // Newtonsoft maps each array element onto Product. A mismatch
                                    // is logged and yields an empty list.
                                    List<Product> products = jsonObject["data"].ToObject<List<Product>>();
                                    MSG(listBoxConsole, $"Debug: Deserialized {products.Count} products");
                                    return products;
                                }
                                catch (Exception ex)
                                {
                                    MSG(listBoxConsole, $"Fehler bei der Deserialisierung: {ex.Message}, StackTrace: {ex.StackTrace}");
                                    return new List<Product>();
                                }
                            }
                            else
                            {
                                string message = jsonObject["message"]?.ToString() ?? "Unbekannter Fehler";
                                MSG(listBoxConsole, $"Fehler: {message}");
                                // The server's rejection is treated as an invalid login: the
                                // stored credentials are cleared and the login dialog opens.
                                logout_settings();
                                return new List<Product>();

                            }
                        }
                        catch (Newtonsoft.Json.JsonException ex)
                        {
                            MSG(listBoxConsole, $"Fehler beim Parsen der JSON-Antwort: {ex.Message}, StackTrace: {ex.StackTrace}");
                            return new List<Product>();
                        }
                    }
                    else
                    {
                        MSG(listBoxConsole, $"Fehler bei der API-Anfrage. Status: {response.StatusCode}, Response: {responseContent}");
                        return new List<Product>();
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                MSG(listBoxConsole, $"Netzwerkfehler: {ex.Message}, StackTrace: {ex.StackTrace}");
                return new List<Product>();
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"Allgemeiner Fehler: {ex.Message}, StackTrace: {ex.StackTrace}");
                return new List<Product>();
            }
        }

        /// <summary>
        /// Tells whether candidatePath lies strictly inside basePath after both are made absolute,
        /// which resolves ".." and relative segments. The comparison ignores case, and the base
        /// path itself counts as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string basePath, string candidatePath)
        {
            string baseFull = Path.GetFullPath(basePath);
            // The trailing separator stops a sibling with the same prefix from matching. Example:
            // base "C:\Temp" becomes "C:\Temp\", so "C:\TempX\a" is rejected.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string candidateFull = Path.GetFullPath(candidatePath);
            return candidateFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        // Hilfsmethoden für sicheren Zugriff
        private void SafeAddToListBox(ListBox listBox, string message)
        {
            // Adds the message in all cases. From a background thread it marshals to the UI thread
            // with Invoke, which waits until the item is added.
            if (listBox.InvokeRequired)
            {
                listBox.Invoke(new Action(() => listBox.Items.Add(message)));
            }
            else
            {
                listBox.Items.Add(message);
            }
        }

        /// <summary>
        /// Writes only when DEBUG is true, prefixed with "DEBUG: ". With DEBUG false every message
        /// sent through here, error texts included, is dropped.
        /// </summary>
        private void MSG(ListBox listBox, string message)
        {
            if (DEBUG == true)
            {
                if (listBox.InvokeRequired)
                {
                    listBox.Invoke(new Action(() => listBox.Items.Add("DEBUG: " + message)));
                }
                else
                {
                    listBox.Items.Add("DEBUG: " + message);
                }
            }
        }


        private async Task<string> GetFirstFolderAsync(string ftpPath)
        {
            try
            {
                using (HttpClient client = new HttpClient()) // API-Aufruf, um zu sehen, wie viele Verzeichnisse wirklich vorhanden sind.
                {
                    string url = Settings.Default.ServerUrl + "/RAM/API/list_files.php"; // Dateien und Verzeichnisse auflisten

                    var formData = new FormUrlEncodedContent(new[]
                    {
            new KeyValuePair<string, string>("apiToken", apiKey),
            new KeyValuePair<string, string>("dir", ftpPath)
        });
                    MSG(listBoxConsole, $"📡 API-Aufruf (POST) an: {url}");

                    HttpResponseMessage response = await client.PostAsync(url, formData);

                    if (!response.IsSuccessStatusCode)
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Fehler beim Abrufen der Verzeichnisliste von {ftpPath}: {response.StatusCode} - {errorResponse}");
                    }

                    string apiResponse = await response.Content.ReadAsStringAsync();
                    JsonData jsonData = JsonSerializer.Deserialize<JsonData>(apiResponse);

                    // Suche nach dem ersten Verzeichnis im "entries"-Array
                    string firstFolder = jsonData.Entries
                        .Where(entry => entry.IsDirectory)
                        .Select(entry => entry.Path?.Replace(jsonData.FtpRoot, "")?.TrimStart('/')?
                            .Split('/').FirstOrDefault(s => !string.IsNullOrEmpty(s))) // Ersten nicht-leeren Ordner nehmen
                        .FirstOrDefault(folder => folder != null && !folder.Contains("ext_")); // "ext_"-Ordner filtern

                    if (string.IsNullOrEmpty(firstFolder))
                    {
                        MSG(listBoxConsole, $"⚠️ Kein Verzeichnis in {ftpPath} gefunden.");
                    }
                    else
                    {
                        MSG(listBoxConsole, $"📁 Erstes Verzeichnis gefunden: {firstFolder}");
                    }


                    return firstFolder;
                }
            }
            catch (Exception ex)
            {
                MSG(listBoxConsole, $"❌ Fehler beim Abrufen des ersten Ordners: {ex.Message}");
                return null;
            }
        }


        /// <summary>
        /// Runs the version check, then, unless an update blocked it, builds a FolderItem for every
        /// product concurrently and fills listBoxFolders in product order. A product counts as
        /// installed when RAM.json has its RAM_folder, and as outdated when the recorded version
        /// differs from the highest listed version. Every error is shown in a message box and the
        /// console.
        /// </summary>
        private async Task LoadFolders()
        {
            try
            {
                // An available update sets BlockFolders before the check below, so the list stays
                // empty.
                await CheckAppVersionOnStartup(); // 🔔 Versionscheck durchführen

                // The list is cleared before the slow network work, so stale entries are not shown
                // during the load.
                listBoxFolders.Items.Clear();

                if (!BlockFolders)
                {
                    // Select with an async lambda starts all product tasks right away. Each
                    // installed product adds its own version listing requests. Task.WhenAll
                    // returns the results in product order.
                    var tasks = (await GetProductData()).Select(async product =>
                    {
                        try
                        {
                            string title = product.title;
                            string folder = product.RAM_folder;
                            string provider = product.RAM_provider;
                            bool purchased = product.purchased;

                            // Products without a folder or provider cannot be located on the
                            // server or on disk and are left out of the list.
                            if (string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(provider))
                                return null;

                            // Installiert prüfen (RAM.json)
                            string jsonPath = Path.Combine(localBasePath, "RAM.json");
                            bool isInstalled = false;

                            if (File.Exists(jsonPath))
                            {
                                try
                                {
                                    var ramEntries = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(await File.ReadAllTextAsync(jsonPath));
                                    // Records without a RAM_folder key are ignored here instead of
                                    // throwing.
                                    isInstalled = ramEntries?.Any(i => i.ContainsKey("RAM_folder") && i["RAM_folder"] == folder) ?? false;
                                }
                                catch (Exception ex) { MSG(listBoxConsole, $"⚠️ Fehler beim Lesen der JSON für {title}: {ex.Message}"); }
                            }

                            // Versionsvergleich
                            bool isOutdated = false;

                            // The version listing is only requested for installed products, since
                            // only they can be outdated.
                            if (isInstalled)
                            {
                                try
                                {
                                    var versions = await GetVersionsFromDataFolder(product);
                                    if (versions.Any())
                                    {
                                        // Unparsable names such as "Test" map to null, which sorts
                                        // below every Version. Example: [1.2, Test, 1.10] gives
                                        // 1.10. A list holding only "Test" gives "Test".
                                        string latestVersion = versions.OrderByDescending(v => Version.TryParse(v, out var parsed) ? parsed : null).First();

                                        string ramJsonVersion = null;
                                        if (File.Exists(jsonPath))
                                        {
                                            var ramEntries = JsonSerializer.Deserialize<List<RamEntry>>(await File.ReadAllTextAsync(jsonPath));
                                            ramJsonVersion = ramEntries?.FirstOrDefault(e => e.RAM_folder == folder)?.Version;
                                        }

                                        // Any difference counts as outdated, including an
                                        // installed version higher than the newest one listed. The
                                        // item then gets the ↑ prefix and IsInstalled false.
                                        // Installed and current gives the ✅ prefix. Not installed
                                        // leaves the bare title.
                                        if (!string.IsNullOrEmpty(ramJsonVersion) && ramJsonVersion != latestVersion)
                                        {
                                            isOutdated = true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MSG(listBoxConsole, $"⚠️ Fehler beim Versionsvergleich für {title}: {ex.Message}");
                                }
                            }


                            // ListItem zurückgeben
                            return new FolderItem
                            {
                                Title = isInstalled && !isOutdated ? $"✅ {title}"
                                       : isOutdated ? $"↑ {title}"
                                       : title,
                                IsInstalled = isInstalled && !isOutdated,
                                IsPurchased = purchased,
                                IsOutdated = isOutdated
                            };
                        }
                        catch (Exception ex)
                        {
                            // One failing product only drops that product from the list.
                            MSG(listBoxConsole, $"❌ Fehler bei Produktverarbeitung: {ex.Message}");
                            return null;
                        }
                    });

                    // Drops the products skipped or failed above.
                    var results = (await Task.WhenAll(tasks)).Where(r => r != null);

                    // Invoke marshals the list update to the UI thread, and on that thread it runs
                    // straight away. The list is cleared again so the items are only added once.
                    this.Invoke(new Action(() =>
                    {
                        // UI mit Ergebnissen befüllen
                        listBoxFolders.Items.Clear();
                        foreach (var item in results)
                        {
                            listBoxFolders.Items.Add(item);
                        }
                        if (DEBUG != true)
                            listBoxConsole.Items.Clear();
                        listBoxConsole.Items.Add("✅ Addons erfolgreich geladen!");
                    }));
                }
            }
            catch (Exception ex)
            {
                // Also reached when GetProductData fails in a way it does not catch itself.
                MessageBox.Show($"Fehler beim Laden der Addons: {ex.Message}", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                listBoxConsole.Items.Add($"❌ Fehler beim Laden der Addons: {ex.Message}");
            }
        }

        /// <summary>
        /// One RAM.json record. System.Text.Json matches property names case-sensitively by
        /// default, so the keys written by btnDownload_Click must stay exactly "RAM_folder" and
        /// "Version".
        /// </summary>
        public class RamEntry
        {
            public string RAM_folder { get; set; } = string.Empty;
            public string Version { get; set; } = string.Empty;
        }

        /// <summary>
        /// Owner-draw handler for listBoxFolders. It reads the status flags by reflection, so an
        /// item of any other type is drawn white with its ToString text. Precedence: installed and
        /// current is green, outdated is goldenrod, not purchased is gray, and everything else is
        /// white. An outdated product that was not purchased is therefore goldenrod.
        /// </summary>
        private void listBoxFolders_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The list raises DrawItem with index -1 when it has no items to draw.
            if (e.Index < 0) return;

            // Das zu zeichnende Element holen
            object folderObj = listBoxFolders.Items[e.Index];

            // Prüfen, ob das Objekt eine IsInstalled- und IsPurchased-Property hat (dynamisch)
            bool isInstalled = folderObj?.GetType().GetProperty("IsInstalled")?.GetValue(folderObj) is bool i && i;
            bool isPurchased = folderObj?.GetType().GetProperty("IsPurchased")?.GetValue(folderObj) is bool p && p;
            bool isOutdated = folderObj?.GetType().GetProperty("IsOutdated")?.GetValue(folderObj) is bool u && u;

            e.DrawBackground();
            Brush brush = Brushes.White;

            if (isInstalled && !isOutdated)
                brush = Brushes.ForestGreen;
            else if (isOutdated)
                brush = Brushes.Goldenrod;
            else if (!isPurchased)
                brush = Brushes.Gray;

            // Holen Sie den anzuzeigenden Text
            string displayText = folderObj?.GetType().GetProperty("Title")?.GetValue(folderObj)?.ToString() ?? folderObj.ToString();


            // The text is drawn inside the item bounds with the list's font. The title already
            // carries its status marker.
            e.Graphics.DrawString(displayText, e.Font, brush, e.Bounds);
            e.DrawFocusRectangle();
        }
    }
}
