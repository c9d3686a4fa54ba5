using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using MelviTor.Properties;
using Newtonsoft.Json.Linq;

namespace MelviTor
{
    public partial class Auth : Form
    {
        public Auth()
        {
            InitializeComponent();
            anmeldenButton.Click += anmeldenButton_Click;
        }

        private async void anmeldenButton_Click(object sender, EventArgs e)
        {
            string email = emailTextBox.Text.Trim();
            string passwort = passwortTextBox.Text;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(passwort))
            {
                MessageBox.Show("Bitte E-Mail und Passwort eingeben.", "Anmeldung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            anmeldenButton.Enabled = false;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var formData = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("email", email),
                        new KeyValuePair<string, string>("password", passwort)
                    });

                    HttpResponseMessage response = await client.PostAsync(Settings.Default.ServerUrl + "/RAM/API/login.php", formData);
                    var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync());

                    if (jsonObject["status"]?.ToString() != "success" || jsonObject["token"] == null)
                    {
                        string message = jsonObject["message"]?.ToString() ?? "Anmeldung fehlgeschlagen.";
                        MessageBox.Show(message, "Anmeldung", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Das Token wird hier nur gelesen; der Server prüft es bei jedem Aufruf.
                    string token = jsonObject["token"].ToString();
                    JwtSecurityToken jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);

                    Settings.Default.jwtToken = token;
                    Settings.Default.customerID = int.Parse(jwt.Claims.First(c => c.Type == "customerID").Value);
                    Settings.Default.userGroup = jwt.Claims.FirstOrDefault(c => c.Type == "userGroup")?.Value ?? "";
                    Settings.Default.Save();
                }

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Anmeldung fehlgeschlagen: {ex.Message}", "Anmeldung", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                anmeldenButton.Enabled = true;
            }
        }
    }
}
