using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using MelviTor.Properties;
using Newtonsoft.Json.Linq;
using StubServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviTor.Tests
{
    // One stand-in server on a temp copy of the catalogue and one simulator folder for the test's
    // process; Main reads both into static fields once, as the program does at its start.
    public static class Env
    {
        public static readonly string Catalogue;
        public static readonly string Simulator;
        public static readonly string ServerUrl;
        // What the program's async handlers threw on the UI thread (Mono drops it silently).
        public static readonly List<Exception> UiErrors = new List<Exception>();

        static Env()
        {
            string root = Path.Combine(Path.GetTempPath(), "melvitor-tests-" + Guid.NewGuid().ToString("N"));
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "stubs", "catalogue")))
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            Catalogue = Path.Combine(root, "catalogue");
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "stubs", "catalogue"), "*", SearchOption.AllDirectories))
            {
                string target = Catalogue + file.Substring(Path.Combine(repo, "stubs", "catalogue").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Simulator = Path.Combine(root, "RailWorks");

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new AddonServer(port, Catalogue);
            server.Start();
            ServerUrl = server.Url;

            Settings.Default["ServerUrl"] = ServerUrl;
            Settings.Default.LocalBasePath = Simulator;
            Settings.Default.Save();
        }

        // An empty simulator folder (Assets, Content, LogMate.exe) and RAM.json with the given entries.
        public static void ResetSimulator(params (string folder, string version)[] installed)
        {
            if (Directory.Exists(Simulator))
                Directory.Delete(Simulator, true);
            Directory.CreateDirectory(Path.Combine(Simulator, "Assets"));
            Directory.CreateDirectory(Path.Combine(Simulator, "Content"));
            File.WriteAllText(Path.Combine(Simulator, "LogMate.exe"), "");
            if (installed.Length > 0)
                WriteRamJson(installed);
            lock (UiErrors) UiErrors.Clear();
        }

        public static void WriteRamJson(params (string folder, string version)[] installed) =>
            File.WriteAllText(Path.Combine(Simulator, "RAM.json"),
                new JArray(installed.Select(i => new JObject { ["RAM_folder"] = i.folder, ["Version"] = i.version })).ToString());

        public static string RamVersion(string folder) =>
            File.Exists(Path.Combine(Simulator, "RAM.json"))
                ? (string)JArray.Parse(File.ReadAllText(Path.Combine(Simulator, "RAM.json"))).FirstOrDefault(e => (string)e["RAM_folder"] == folder)?["Version"]
                : null;

        // Signs in at the stand-in server the way Auth does and stores what Auth stores.
        public static void SignIn(string email, string password, params string[] purchased)
        {
            using (var client = new HttpClient())
            {
                var login = JObject.Parse(Post(client, "/RAM/API/login.php", ("email", email), ("password", password)));
                var jwt = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken((string)login["token"]);
                Settings.Default.jwtToken = (string)login["token"];
                Settings.Default.customerID = int.Parse(jwt.Claims.First(c => c.Type == "customerID").Value);
                Settings.Default.userGroup = jwt.Claims.First(c => c.Type == "userGroup").Value;
                Settings.Default.isLoggedIn = true;
                Settings.Default.Save();
                // The shop's billing is a stand-in: only this call of a test marks a purchase.
                foreach (string folder in purchased)
                    Post(client, "/stub/purchase", ("customerID", Settings.Default.customerID.ToString()), ("RAM_folder", folder));
            }
        }

        private static string Post(HttpClient client, string path, params (string key, string value)[] form) =>
            client.PostAsync(ServerUrl + path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.key, f.value))))
                .Result.Content.ReadAsStringAsync().Result;
    }

    // The program's windows on one STA thread for the whole process (Mono posts every await's
    // continuation to the thread that created the first control), driven the way a user would.
    public sealed class App : IDisposable
    {
        private static Control pump;
        private static SynchronizationContext recording;
        private static App current;
        private bool programEnded;
        public Main Main { get; private set; }

        static App()
        {
            var ready = new ManualResetEventSlim();
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                created.BeginInvoke((Action)(() => recording = new RecordingContext(SynchronizationContext.Current)));
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            pump = created;
        }

        // Main created and shown as Program does for a signed-in user.
        public static App StartMain()
        {
            var app = current = new App();
            On(pump, () => { app.Main = new Main(); app.Main.Show(); });
            return app;
        }

        public static App StartProgram()
        {
            var app = new App();
            Later(pump, () => { MelviTor.Program.Main(); app.programEnded = true; });
            return app;
        }

        // Shows a window modally on the UI thread and waits until it has closed.
        public static void ShowModal(Func<Form> create)
        {
            bool closed = false;
            Later(pump, () => { using (Form form = create()) form.ShowDialog(); closed = true; });
            Until(() => closed);
        }

        public void WaitEnded() => Until(() => programEnded || (Main != null && Main.IsDisposed));

        public void Dispose()
        {
            foreach (Form form in OpenForms())
                try { On(form, form.Close); } catch (Exception) { }
            Until(() => OpenForms().Length == 0);
        }

        public static Form[] OpenForms()
        {
            for (int attempt = 0; ; attempt++)
            {
                try { return Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) when (attempt < 50) { Thread.Sleep(20); }
            }
        }

        public static void Until(Func<bool> condition, int timeoutMs = 20000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                try { if (condition()) return; } catch (Exception) when (DateTime.UtcNow < deadline) { }
                Assert.True(DateTime.UtcNow < deadline, "Zeitüberschreitung beim Warten; offen: " + string.Join(", ", OpenForms().Select(f => f.GetType().Name + " '" + f.Text + "'"))
                    + "; Konsole: " + string.Join(" | ", current?.Console() ?? new string[0]));
                Thread.Sleep(50);
            }
        }

        public static T On<T>(Control control, Func<T> func) => (T)control.Invoke(func);
        public static void On(Control control, Action action) => control.Invoke(action);
        public static void Later(Control control, Action action) => control.BeginInvoke(action);

        public static T Get<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        public static Form WaitForm(string typeName)
        {
            Form found = null;
            Until(() => (found = OpenForms().FirstOrDefault(f => f.GetType().Name == typeName && f.IsHandleCreated && f.Visible)) != null);
            return found;
        }

        // The click's handler runs under a context that keeps what it throws.
        public static void Click(Form form, string button) => Later(form, () =>
        {
            SynchronizationContext.SetSynchronizationContext(recording);
            Get<Button>(form, button).PerformClick();
        });

        // Waits for a message box, answers it with its first button and returns its text.
        public static string AnswerMessage()
        {
            Form box = WaitForm("MessageBoxForm");
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            Later(box, () => box.Controls.OfType<Button>().First().PerformClick());
            Until(() => !OpenForms().Contains(box));
            return text;
        }

        public T OnMain<T>(Func<T> func) => On(Main, func);
        public T Control<T>(string name) where T : Control => Get<T>(Main, name);
        public string[] Console() => Main == null || Main.IsDisposed ? new string[0] : OnMain(() => Control<ListBox>("listBoxConsole").Items.Cast<object>().Select(i => i.ToString()).ToArray());
        public Main.FolderItem[] Items() => OnMain(() => Control<ListBox>("listBoxFolders").Items.Cast<Main.FolderItem>().ToArray());

        public void WaitLoaded() => Until(() => Console().Contains("✅ Addons erfolgreich geladen!"));

        // Selects a product in the list and waits until its details are shown.
        public void Select(string title)
        {
            On(Main, () =>
            {
                var list = Control<ListBox>("listBoxFolders");
                list.SelectedItem = list.Items.Cast<Main.FolderItem>().Single(i => i.Title.EndsWith(title));
            });
            Until(() => OnMain(() => Control<GroupBox>("groupBoxInfo").Text == title && Control<ComboBox>("comboBoxVersions").Items.Count > 0));
        }

        public string[] Versions() => OnMain(() => Control<ComboBox>("comboBoxVersions").Items.Cast<string>().ToArray());

        // Chooses the version, clicks the download button and accepts the licence.
        public void StartInstall(string version)
        {
            On(Main, () => Control<ComboBox>("comboBoxVersions").SelectedItem = version);
            Click(Main, "btnDownload");
            Click(WaitForm("Lizenz"), "acceptButton");
        }

        public void AnswerExtensions(params string[] tick)
        {
            Form form = WaitForm("Erweiterungen");
            var list = Get<CheckedListBox>(form, "erweiterungenListBox");
            Until(() => On(form, () => list.Items.Count) > 0);
            On(form, () =>
            {
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, tick.Contains(((ExtensionEntry)list.Items[i]).DisplayName));
            });
            Click(form, "weiterButton");
        }

        public void WaitInstalled() =>
            Assert.StartsWith("Installation für", AnswerMessage());
    }

    public sealed class RecordingContext : SynchronizationContext
    {
        private readonly SynchronizationContext inner;

        public RecordingContext(SynchronizationContext inner) => this.inner = inner;

        public override void Post(SendOrPostCallback callback, object state) =>
            inner.Post(s => { try { callback(s); } catch (Exception e) { lock (Env.UiErrors) Env.UiErrors.Add(e); } }, state);

        public override void Send(SendOrPostCallback callback, object state) => inner.Send(callback, state);

        public override SynchronizationContext CreateCopy() => this;
    }
}
