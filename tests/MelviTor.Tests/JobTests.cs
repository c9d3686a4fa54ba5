/*
 * End-to-end tests drive the running program through its windows, one test per numbered job,
 * against the simulator folder and catalogue that Env prepares. Each test first resets that state
 * with Env.ResetSimulator. Most then sign in an account through Env.SignIn along with the product
 * folders it owns, start the program with App and wait for the product list before acting.
 * Controls are read and changed through App.On, App.Click and App.Later, while App.Until polls for
 * results that appear later. Assertions check window texts, Settings.Default, files under
 * Env.Simulator and the versions recorded in RAM.json.
 */
using System.IO;
using System.Linq;
using MelviTor.Properties;

namespace MelviTor.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Two accounts take part: the tester signs in as customer 2 with groups "2;15" and sees an
        /// extra "Test" version, while the customer sees only numbered versions.
        /// </summary>
        private const string Kunde = "kunde@example.com", KundePasswort = "geheim123";
        private const string Tester = "tester@example.com", TesterPasswort = "geheim456";

        [Fact]
        public void Job03_List_marks_installed_outdated_and_not_purchased_products()
        {
            Env.ResetSimulator(("DemoStrecke", "1.0"));
            Env.SignIn(Kunde, KundePasswort, "DemoWagen", "DemoStrecke");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                // Ordering by the title without its status marks (the leading ✅ or ↑ and the
                // space) keeps the order the same whatever the install state, so the indexes below
                // always mean Güterwagen, Strecke, Szenario.
                var items = app.Items().OrderBy(i => i.Title.TrimStart('✅', '↑', ' ')).ToArray();
                Assert.Equal(new[] { "Demo Güterwagen", "✅ Demo Strecke", "Demo Szenario" }, items.Select(i => i.Title));
                // With DemoStrecke reset at 1.0 and the account owning DemoWagen and DemoStrecke,
                // the route is owned and installed, the wagon owned but absent and the scenario
                // not bought.
                Assert.True(items[1].IsInstalled && items[1].IsPurchased);
                Assert.True(!items[0].IsInstalled && items[0].IsPurchased);
                Assert.False(items[2].IsPurchased);

                // 1.0 installed while the server has 1.1: outdated (↑, gold) after "Aktualisieren".
                Env.WriteRamJson(("DemoStrecke", "1.0"), ("DemoWagen", "1.0"));
                // "btnListFolders" reloads the list, which is how the newly written RAM.json gets
                // read.
                App.Click(app.Main, "btnListFolders");
                // The reload finishes later, so the test polls for the new title instead of
                // reading the list at once.
                App.Until(() => app.Items().Any(i => i.Title == "↑ Demo Güterwagen"));
                var wagen = app.Items().Single(i => i.Title == "↑ Demo Güterwagen");
                // An outdated product is not counted as installed.
                Assert.True(wagen.IsOutdated && !wagen.IsInstalled);
            }
        }
    

        [Fact]
        public void Job01_Start_signs_in_through_Auth_and_opens_the_list()
        {
            Env.ResetSimulator();
            // The saved login is cleared and saved, so StartProgram must begin with the Auth
            // window rather than Main.
            Settings.Default.isLoggedIn = false;
            Settings.Default.jwtToken = "";
            Settings.Default.Save();
            using (App app = App.StartProgram())
            {
                Form auth = App.WaitForm("Auth");
                App.Click(auth, "anmeldenButton");
                // With both fields empty the click yields a message box, and AnswerMessage returns
                // its text.
                Assert.Equal("Bitte E-Mail und Passwort eingeben.", App.AnswerMessage());

                App.On(auth, () => { App.Get<TextBox>(auth, "emailTextBox").Text = Tester; App.Get<TextBox>(auth, "passwortTextBox").Text = "falsch"; });
                App.Click(auth, "anmeldenButton");
                Assert.Equal("E-Mail oder Passwort falsch.", App.AnswerMessage());
                // A wrong password stores no token.
                Assert.Equal("", Settings.Default.jwtToken);

                App.On(auth, () => App.Get<TextBox>(auth, "passwortTextBox").Text = TesterPasswort);
                App.Click(auth, "anmeldenButton");
                Form main = App.WaitForm("Main");
                // Main fills listBoxFolders after it opens, so the count of 3 is polled.
                App.Until(() => App.On(main, () => App.Get<ListBox>(main, "listBoxFolders").Items.Count) == 3);
                Assert.True(Settings.Default.isLoggedIn);
                Assert.Equal(2, Settings.Default.customerID);
                Assert.Equal("2;15", Settings.Default.userGroup);
                // A JSON Web Token has three dot-separated parts (header, payload, signature), so
                // three pieces show that a real token was stored.
                Assert.Equal(3, Settings.Default.jwtToken.Split('.').Length);

                // Closing Main ends the program, and WaitEnded waits for that.
                App.On(main, main.Close);
                app.WaitEnded();
            }
        }

        [Fact]
        public void Job02_Version_check_reports_current_version_and_fetches_a_newer_installer()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort);
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                // CheckAppVersionOnStartup is a private instance method, so reflection reaches it
                // and App.On runs it on the form.
                var check = typeof(Main).GetMethod("CheckAppVersionOnStartup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                App.On(app.Main, () => check.Invoke(app.Main, null));
                // With no newer installer in the catalogue, the check only reports the current
                // version.
                App.Until(() => app.Console().Contains("✅ Du verwendest die aktuellste Version."));
            }

            // A "1.0.5" folder under RAM/Installer in the catalogue makes a newer version
            // available, and its setup.msi is expected to be downloaded into the temp folder.
            string newer = Path.Combine(Env.Catalogue, "RAM", "Installer", "1.0.5");
            string downloaded = Path.Combine(Path.GetTempPath(), "setup.msi");
            // An old download is deleted first, so the wait below can only succeed on a fresh copy
            // with the 1.0.5 contents.
            File.Delete(downloaded);
            Directory.CreateDirectory(newer);
            File.WriteAllText(Path.Combine(newer, "setup.msi"), "MelviTor Setup 1.0.5");
            try
            {
                using (App app = App.StartMain())
                {
                    Assert.StartsWith("Eine neue Version (1.0.5) ist verfügbar!", App.AnswerMessage());
                    App.Until(() => File.Exists(downloaded) && File.ReadAllText(downloaded) == "MelviTor Setup 1.0.5");
                    Assert.Contains(app.Console(), line => line.StartsWith("❗ Es ist eine neue Version verfügbar: 1.0.5."));
                    // The assertion shows that the product list stays empty when the program
                    // starts with an update pending.
                    Assert.Empty(app.Items());
                }
            }
            finally
            {
                // Removing the installer folder in finally keeps 1.0.5 from showing up in later
                // tests, even when an assertion fails.
                Directory.Delete(newer, true);
            }
        }

        [Fact]
        public void Job04_Details_show_versions_manuals_and_the_fitting_button()
        {
            Env.ResetSimulator(("DemoWagen", "1.0"), ("DemoStrecke", "1.0"));
            Env.SignIn(Tester, TesterPasswort, "DemoWagen", "DemoStrecke");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Güterwagen");
                // Manuals load after the selection, so their count is polled before the versions
                // are read.
                App.Until(() => app.OnMain(() => app.Control<ListBox>("listBoxManuals").Items.Count) == 1);
                // The tester gets the versions 1.0, 1.1 and Test in that order, while the customer
                // below gets 1.1 then 1.0.
                Assert.Equal(new[] { "1.0", "1.1", "Test" }, app.Versions());
                Assert.Equal("Handbuch.pdf", app.OnMain(() => app.Control<ListBox>("listBoxManuals").Items[0]));
                // In this setup the button offers "Installieren" for the owned wagon, "Erneut
                // Installieren" for the installed route and "Kaufen" for the scenario that was not
                // bought.
                Assert.Equal("Installieren", app.Control<Button>("btnDownload").Text);

                app.Select("Demo Strecke");
                Assert.Equal("Erneut Installieren", app.Control<Button>("btnDownload").Text);
                app.Select("Demo Szenario");
                Assert.Equal("Kaufen", app.Control<Button>("btnDownload").Text);
            }

            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort, "DemoWagen");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Güterwagen");
                Assert.Equal(new[] { "1.1", "1.0" }, app.Versions());
            }
        }

        [Fact]
        public void Job05_Buy_hands_the_shop_address_to_the_system_and_installs_nothing()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort);
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Szenario");
                // The scenario is not bought, so the click starts the shop hand-off through
                // Process.Start instead of an install.
                App.Click(app.Main, "btnDownload");
                // Mono has no shell opener: its refusal, thrown in the click, shows the hand-off.
                App.Until(() => Env.UiErrors.Count > 0);
                // Env.UiErrors collects exceptions raised on the UI. The stack trace ties the
                // Win32Exception to Process.Start called from btnDownload_Click.
                Assert.IsType<System.ComponentModel.Win32Exception>(Env.UiErrors[0]);
                Assert.Contains("System.Diagnostics.Process.Start", Env.UiErrors[0].StackTrace);
                Assert.Contains("btnDownload_Click", Env.UiErrors[0].StackTrace);
                Assert.Equal("Kaufen", app.Control<Button>("btnDownload").Text);
                // No licence window and no RAM.json show that the purchase path began no install.
                Assert.DoesNotContain(App.OpenForms(), f => f is Lizenz);
                Assert.False(File.Exists(Path.Combine(Env.Simulator, "RAM.json")));
            }
        }

        [Fact]
        public void Job06_Install_puts_route_data_assets_and_version_in_place()
        {
            Env.ResetSimulator();
            Env.SignIn(Tester, TesterPasswort, "DemoSzenario", "DemoStrecke");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Szenario");
                app.StartInstall("1.0");
                app.WaitInstalled();
                // The scenario goes under its route's folder in Content/Routes but brings no
                // DemoProvider assets; those arrive only with the route install below.
                Assert.True(File.Exists(Path.Combine(Env.Simulator, "Content", "Routes", "1a2b3c4d-strecke", "Scenarios", "5e6f-szenario", "Scenario.xml")));
                Assert.False(Directory.Exists(Path.Combine(Env.Simulator, "Assets", "DemoProvider")));
                Assert.Equal("1.0", Env.RamVersion("DemoSzenario"));
                App.Until(() => app.Items().Any(i => i.Title == "✅ Demo Szenario"));

                app.Select("Demo Strecke");
                app.StartInstall("1.0");
                app.WaitInstalled();
                Assert.True(File.Exists(Path.Combine(Env.Simulator, "Content", "Routes", "1a2b3c4d-strecke", "RouteProperties.xml")));
                Assert.True(File.Exists(Path.Combine(Env.Simulator, "Assets", "DemoProvider", "Scenery", "Baum.bin")));
                Assert.Equal("1.0", Env.RamVersion("DemoStrecke"));
                // Installing the route keeps the scenario's entry in RAM.json.
                Assert.Equal("1.0", Env.RamVersion("DemoSzenario"));
            }
        }

        [Fact]
        public void Job06_Install_copies_protection_and_only_the_ticked_extensions()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort, "DemoWagen");
            string assets = Path.Combine(Env.Simulator, "Assets", "DemoProvider");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Güterwagen");
                app.StartInstall("1.1");
                // Only the "Sound" extension is ticked in the Erweiterungen window.
                app.AnswerExtensions("Sound");
                app.WaitInstalled();
                // The protection file "DemoWagen.key" is written to the simulator root.
                Assert.Equal("Kopierschutz DemoWagen\n", File.ReadAllText(Path.Combine(Env.Simulator, "DemoWagen.key")));
                Assert.Equal("Ladung 1.1\n", File.ReadAllText(Path.Combine(assets, "RailVehicles", "Wagen", "Ladung.bin")));
                // The ticked extension's files are merged into Audio/Wagen, and the ext_Sound
                // folder itself is not copied.
                Assert.True(File.Exists(Path.Combine(assets, "Audio", "Wagen", "Bremse.wav")));
                Assert.False(Directory.Exists(Path.Combine(assets, "ext_Sound")));
                Assert.Equal("1.1", Env.RamVersion("DemoWagen"));

                // After the assets are deleted the list still shows the wagon as installed,
                // because the check passes on the RAM.json entry.
                Directory.Delete(assets, true);
                App.Until(() => app.Items().Any(i => i.Title == "✅ Demo Güterwagen"));
                app.Select("Demo Güterwagen");
                Assert.Equal("Erneut Installieren", app.Control<Button>("btnDownload").Text);
                app.StartInstall("1.1");
                // Nothing is ticked this time, so Bremse.wav must stay absent after the reinstall
                // while Ladung.bin returns.
                app.AnswerExtensions();
                app.WaitInstalled();
                Assert.True(File.Exists(Path.Combine(assets, "RailVehicles", "Wagen", "Ladung.bin")));
                Assert.False(File.Exists(Path.Combine(assets, "Audio", "Wagen", "Bremse.wav")));

                // The session ends during the install: the failed downloads are reported, RAM.json keeps its version.
                App.Until(() => app.Control<Button>("btnDownload").Text == "Erneut Installieren");
                Env.WriteRamJson(("DemoWagen", "1.0"));
                app.Select("Demo Güterwagen");
                app.StartInstall("1.1");
                // The token is replaced while the Erweiterungen window is open, so the downloads
                // that follow the answer run with a token the server refuses.
                App.WaitForm("Erweiterungen");
                Settings.Default.jwtToken = "abgelaufen";
                app.AnswerExtensions();
                App.Until(() => app.Console().Any(line => line.StartsWith("❌ Fehler bei der Installation:")));
                // The failed install leaves RAM.json at the version it had before.
                Assert.Equal("1.0", Env.RamVersion("DemoWagen"));
            }
        }

        [Fact]
        public void Job06_Extensions_window_without_extensions_closes_itself_and_forgets_an_earlier_choice()
        {
            Env.ResetSimulator();
            // A choice left over from an earlier install is put in place first.
            GlobalSelections.SelectedExtensions = new System.Collections.Generic.List<ExtensionEntry> { new ExtensionEntry { OriginalName = "ext_Sound", DisplayName = "Sound" } };
            // DemoStrecke has no extensions, so the window closes itself and ShowModal returns.
            App.ShowModal(() => new Erweiterungen(new Product { title = "Demo Strecke", RAM_folder = "DemoStrecke" }));
            // Closing without extensions empties the earlier selection instead of keeping it.
            Assert.Empty(GlobalSelections.SelectedExtensions);
        }

        [Fact]
        public void Job07_Refusing_the_licence_downloads_nothing()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort, "DemoStrecke");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Strecke");
                App.Click(app.Main, "btnDownload");
                // "cancelButton" in the Lizenz window refuses the licence.
                App.Click(App.WaitForm("Lizenz"), "cancelButton");
                Assert.Equal("Sie müssen die Lizenzbedingungen akzeptieren, um fortzufahren.", App.AnswerMessage());
                Assert.Equal("Installieren", app.Control<Button>("btnDownload").Text);
                // Empty Assets and Content folders and no RAM.json show that nothing was
                // downloaded.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Env.Simulator, "Assets")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Env.Simulator, "Content")));
                Assert.False(File.Exists(Path.Combine(Env.Simulator, "RAM.json")));
            }
        }

        [Fact]
        public void Job08_Cancelling_an_install_keeps_the_old_version()
        {
            Env.ResetSimulator(("DemoWagen", "1.0"));
            Env.SignIn(Kunde, KundePasswort, "DemoWagen");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Güterwagen");
                Button download = app.Control<Button>("btnDownload");
                // The user clicks "Abbrechen" as soon as the button offers it.
                App.On(app.Main, () => download.TextChanged += (s, e) => { if (download.Text == "Abbrechen") App.Later(download, download.PerformClick); });
                app.StartInstall("1.1");
                app.AnswerExtensions();
                // A cancelled install is reported with the same "❌ Fehler bei der Installation:"
                // line as a failed one.
                App.Until(() => app.Console().Any(line => line.StartsWith("❌ Fehler bei der Installation:")));
                Assert.Equal("1.0", Env.RamVersion("DemoWagen"));
            }
        }

        [Fact]
        public void Job09_Double_clicking_a_manual_saves_it_to_the_documents()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort, "DemoWagen");
            // Manuals are saved under Documents/Addon Manuals, and the old file is deleted so the
            // wait below proves a fresh save.
            string manual = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Addon Manuals", "Handbuch.pdf");
            File.Delete(manual);
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                app.Select("Demo Güterwagen");
                ListBox manuals = app.Control<ListBox>("listBoxManuals");
                App.Until(() => App.On(manuals, () => manuals.Items.Count) == 1);
                App.On(manuals, () =>
                {
                    manuals.SelectedIndex = 0;
                    // OnDoubleClick is protected, so reflection calls it to raise the DoubleClick
                    // event on the selected entry.
                    typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(manuals, new object[] { EventArgs.Empty });
                });
                App.Until(() => File.Exists(manual) && File.ReadAllText(manual) == "Handbuch Demo Güterwagen\n");
                // Mono has no opener for the file: the program says so.
                App.AnswerMessage();
            }
        }

        [Fact]
        public void Job10_A_folder_without_the_simulator_is_refused()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort);
            // A unique temp folder holds an Assets folder and a Railworks.exe, yet the program
            // must still refuse it.
            string wrong = Path.Combine(Path.GetTempPath(), "kein-simulator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(wrong, "Assets"));
            File.WriteAllText(Path.Combine(wrong, "Railworks.exe"), "");
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                App.Click(app.Main, "btnChangePath");
                // Mono's file dialog: type the path into its file name box and press "Open".
                Form dialog = App.WaitForm("DialogForm");
                const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // The private "owner" field of the dialog form holds the FileDialog. Its private
                // file name box and open button are set and pressed through reflection.
                object fileDialog = dialog.GetType().GetField("owner", hidden).GetValue(dialog);
                App.On(dialog, () =>
                {
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", hidden).GetValue(fileDialog)).Text = Path.Combine(wrong, "Railworks.exe");
                    ((Button)typeof(FileDialog).GetField("openSaveButton", hidden).GetValue(fileDialog)).PerformClick();
                });
                Assert.Equal("Bitte das Railworks / Train Simulator Classic Verzeichnis wählen.", App.AnswerMessage());
                // After the refusal the base path is still the simulator folder.
                Assert.Equal(Env.Simulator, Settings.Default.LocalBasePath);
            }
        }

        [Fact]
        public void Job11_Logging_out_asks_for_a_new_sign_in_and_closing_it_ends_the_program()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort);
            // A token the server refuses is saved before start.
            Settings.Default.jwtToken = "abgelaufen";
            Settings.Default.Save();
            using (App app = App.StartMain())
            {
                // A token that the server no longer accepts leads to the sign-in.
                Form auth = App.WaitForm("Auth");
                // The refused token is already cleared by the time Auth appears.
                Assert.Equal("", Settings.Default.jwtToken);
                App.On(auth, () => { App.Get<TextBox>(auth, "emailTextBox").Text = Kunde; App.Get<TextBox>(auth, "passwortTextBox").Text = KundePasswort; });
                App.Click(auth, "anmeldenButton");
                App.Until(() => app.Items().Length == 3);

                // Products asked for without a token: one sign-in, then the list again.
                Settings.Default.jwtToken = "";
                App.Click(app.Main, "btnListFolders");
                auth = App.WaitForm("Auth");
                App.On(auth, () => { App.Get<TextBox>(auth, "emailTextBox").Text = Kunde; App.Get<TextBox>(auth, "passwortTextBox").Text = KundePasswort; });
                App.Click(auth, "anmeldenButton");
                App.Until(() => app.Items().Length == 3);
                // Only one sign-in window opened, and it closed after the sign-in.
                Assert.DoesNotContain(App.OpenForms(), f => f is Auth);

                App.Click(app.Main, "logout");
                auth = App.WaitForm("Auth");
                // Logging out clears the login flag, the token and the customer ID before Auth is
                // shown.
                Assert.False(Settings.Default.isLoggedIn);
                Assert.Equal("", Settings.Default.jwtToken);
                Assert.Equal(0, Settings.Default.customerID);
                // Closing this Auth window ends the program, and WaitEnded waits for that.
                App.Later(auth, auth.Close);
                app.WaitEnded();
            }
        }

        [Fact]
        public void Job12_Ctrl_C_copies_the_selected_console_line()
        {
            Env.ResetSimulator();
            Env.SignIn(Kunde, KundePasswort);
            using (App app = App.StartMain())
            {
                app.WaitLoaded();
                ListBox console = app.Control<ListBox>("listBoxConsole");
                string copied = App.On(console, () =>
                {
                    console.SelectedIndex = 0;
                    // OnKeyDown is protected, so reflection sends Ctrl+C to the console list. The
                    // clipboard is read in the same App.On call.
                    typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(console, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });
                    return Clipboard.GetText();
                });
                // The first console line after loading is the success message.
                Assert.Equal("✅ Addons erfolgreich geladen!", copied);
            }
        }
    }
}
