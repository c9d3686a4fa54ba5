/*
 * Shows a license agreement and records whether the user accepted it. The constructor builds the
 * designer layout, attaches the two button handlers and replaces the placeholder text with the
 * full agreement. Each handler stores the choice in Accepted and then closes the form, so a caller
 * reads Accepted once the form has closed.
 */
namespace MelviTor
{
    public partial class Lizenz : Form
    {
        /// <summary>
        /// Starts false and only the two click handlers change it, so closing the window any other
        /// way, such as with the title-bar close box, reports no consent.
        /// </summary>
        public bool Accepted { get; private set; } = false;

        public Lizenz()
        {
            InitializeComponent();
            // The designer code attaches no Click handlers, so without this wiring both buttons
            // would do nothing. It must come after InitializeComponent, because the buttons are
            // created there.
            acceptButton.Click += acceptButton_Click;
            cancelButton.Click += cancelButton_Click;

            // Runs after InitializeComponent so it overwrites the one-line designer text. The \r\n
            // pairs make each heading and paragraph appear on its own line in the RichTextBox.
            lizenzTextBox.Text =
                        "Endbenutzer-Lizenzvereinbarung (EULA) für Train Simulator Classic Addons von Privivio Austria GesbR\r\n\r\n" +
                        "BITTE LESEN SIE DIE FOLGENDE LIZENZVEREINBARUNG SORGFÄLTIG DURCH. DIE INSTALLATION UND NUTZUNG DES TRAIN SIMULATOR CLASSIC ADDONS STELLT IHRE VOLLSTÄNDIGE ZUSTIMMUNG ZU DEN BEDINGUNGEN DIESER VEREINBARUNG DAR.\r\n\r\n" +
                        "Lizenzgewährung:\r\n" +
                        "Privivio Austria GesbR gewährt Ihnen eine nicht exklusive, nicht übertragbare Lizenz zur Nutzung der im Installer enthaltenen Addons ausschließlich für die eigene nicht kommerzielle Nutzung im Train Simulator Classic.\r\n\r\n" +
                        "Nutzung:\r\n" +
                        "Die Addons dürfen ausschließlich für den persönlichen Gebrauch innerhalb des Train Simulator Classic verwendet werden. Eine kommerzielle Nutzung, öffentliche Verbreitung oder Weitergabe, insbesondere gegen Entgelt oder im Rahmen von kostenpflichtigen Angeboten, ist ausdrücklich untersagt.\r\n\r\n" +
                        "Einschränkungen:\r\n" +
                        "Es ist nicht gestattet, die Addons oder den Installer zu dekompilieren, disassemblieren, zurückzuentwickeln oder anderweitig zu versuchen, den Quellcode oder die enthaltenen Daten zu ermitteln. Veränderungen, Vermietung, Verleih, Vertrieb oder Unterlizenzierung der Addons ist nicht erlaubt.\r\n\r\n" +
                        "Eigentumsrechte:\r\n" +
                        "Die Addons und alle enthaltenen Inhalte bleiben Eigentum von Privivio Austria GesbR. Sie sind durch Urheberrechte und andere Gesetze zum Schutz geistigen Eigentums geschützt. Diese Lizenz räumt Ihnen keinerlei Eigentumsrechte an den Addons ein.\r\n\r\n" +
                        "Updates und Upgrades:\r\n" +
                        "Privivio Austria GesbR kann gelegentlich Updates oder Erweiterungen für die Addons bereitstellen. Die Nutzung solcher Updates oder Erweiterungen unterliegt ebenfalls den Bedingungen dieser EULA.\r\n\r\n" +
                        "Haftungsausschluss:\r\n" +
                        "Die Addons und der Installer werden \"wie besehen\" bereitgestellt. Privivio Austria GesbR übernimmt keine Garantie hinsichtlich der Eignung für einen bestimmten Zweck oder die Fehlerfreiheit.\r\n\r\n" +
                        "Haftungsbeschränkung:\r\n" +
                        "Privivio Austria GesbR haftet nicht für direkte, indirekte, zufällige, besondere oder Folgeschäden, die durch die Nutzung oder Unmöglichkeit der Nutzung der Addons oder des Installers entstehen.\r\n\r\n" +
                        "Allgemeines:\r\n" +
                        "Diese EULA unterliegt dem Recht der Republik Österreich. Gerichtsstand für alle Streitigkeiten im Zusammenhang mit dieser Vereinbarung ist Mürzzuschlag, Österreich.\r\n\r\n" +
                        "Durch die Installation, Kopie oder Nutzung der Addons erklären Sie sich mit allen Bedingungen dieser Endbenutzer-Lizenzvereinbarung einverstanden. Wenn Sie diesen Bedingungen nicht zustimmen, dürfen Sie die Addons nicht installieren, kopieren oder verwenden.";
        }

        private void acceptButton_Click(object? sender, EventArgs e)
        {
            // Set before Close, so the value is already in place for closing-event handlers and
            // for the code that showed the form.
            Accepted = true;
            this.Close();
        }

        private void cancelButton_Click(object? sender, EventArgs e)
        {
            // Written explicitly so the form reports refusal whatever value Accepted held before.
            Accepted = false;
            this.Close();
        }
    }
}
