namespace MelviTor
{
    partial class Main
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            btnDownload = new Button();
            btnListFolders = new Button();
            listBoxFolders = new ListBox();
            progressBar1 = new ProgressBar();
            listBoxConsole = new ListBox();
            btnChangePath = new Button();
            groupBoxInfo = new GroupBox();
            flowLayoutPanel1 = new FlowLayoutPanel();
            labelVersions = new Label();
            comboBoxVersions = new ComboBox();
            labelManuals = new Label();
            listBoxManuals = new ListBox();
            pictureBox1 = new PictureBox();
            labelTitle = new Label();
            logout = new Button();
            panel1 = new Panel();
            versionLabel = new Label();
            pictureBox2 = new PictureBox();
            labelProgress = new Label();
            groupBoxInfo.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
            SuspendLayout();
            // 
            // btnDownload
            // 
            btnDownload.BackColor = Color.FromArgb(30, 30, 30);
            btnDownload.FlatAppearance.BorderColor = Color.DimGray;
            btnDownload.FlatStyle = FlatStyle.Flat;
            btnDownload.Font = new Font("Segoe UI", 12F);
            btnDownload.ForeColor = Color.White;
            btnDownload.Location = new Point(9, 30);
            btnDownload.Margin = new Padding(0, 0, 0, 10);
            btnDownload.Name = "btnDownload";
            btnDownload.Size = new Size(315, 47);
            btnDownload.TabIndex = 0;
            btnDownload.Text = "Installieren";
            btnDownload.UseVisualStyleBackColor = false;
            btnDownload.Click += btnDownload_Click;
            // 
            // btnListFolders
            // 
            btnListFolders.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnListFolders.BackColor = Color.FromArgb(30, 30, 30);
            btnListFolders.FlatAppearance.BorderColor = Color.DimGray;
            btnListFolders.FlatStyle = FlatStyle.Flat;
            btnListFolders.Font = new Font("Segoe UI", 12F);
            btnListFolders.ForeColor = Color.White;
            btnListFolders.Location = new Point(541, 17);
            btnListFolders.Margin = new Padding(4, 3, 4, 3);
            btnListFolders.Name = "btnListFolders";
            btnListFolders.Size = new Size(119, 47);
            btnListFolders.TabIndex = 1;
            btnListFolders.Text = "Aktualisieren";
            btnListFolders.UseVisualStyleBackColor = false;
            btnListFolders.Click += btnListFolders_Click;
            // 
            // listBoxFolders
            // 
            listBoxFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            listBoxFolders.BackColor = Color.FromArgb(45, 45, 48);
            listBoxFolders.BorderStyle = BorderStyle.None;
            listBoxFolders.DrawMode = DrawMode.OwnerDrawFixed;
            listBoxFolders.Font = new Font("Arial", 12F);
            listBoxFolders.ForeColor = Color.White;
            listBoxFolders.FormattingEnabled = true;
            listBoxFolders.ItemHeight = 21;
            listBoxFolders.Location = new Point(13, 85);
            listBoxFolders.Margin = new Padding(4, 3, 4, 3);
            listBoxFolders.MaximumSize = new Size(279, 491);
            listBoxFolders.MinimumSize = new Size(279, 491);
            listBoxFolders.Name = "listBoxFolders";
            listBoxFolders.Size = new Size(279, 483);
            listBoxFolders.TabIndex = 2;
            listBoxFolders.DrawItem += listBoxFolders_DrawItem;
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.BackColor = Color.FromArgb(30, 30, 30);
            progressBar1.ForeColor = Color.DeepSkyBlue;
            progressBar1.Location = new Point(13, 651);
            progressBar1.Margin = new Padding(9, 11, 9, 11);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(891, 30);
            progressBar1.TabIndex = 3;
            progressBar1.Visible = false;
            // 
            // listBoxConsole
            // 
            listBoxConsole.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            listBoxConsole.BackColor = Color.FromArgb(45, 45, 48);
            listBoxConsole.BorderStyle = BorderStyle.None;
            listBoxConsole.Font = new Font("Arial", 12F);
            listBoxConsole.ForeColor = Color.White;
            listBoxConsole.FormattingEnabled = true;
            listBoxConsole.ItemHeight = 18;
            listBoxConsole.Location = new Point(13, 582);
            listBoxConsole.Margin = new Padding(4, 3, 4, 3);
            listBoxConsole.MinimumSize = new Size(891, 37);
            listBoxConsole.Name = "listBoxConsole";
            listBoxConsole.Size = new Size(891, 36);
            listBoxConsole.Sorted = true;
            listBoxConsole.TabIndex = 6;
            // 
            // btnChangePath
            // 
            btnChangePath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnChangePath.BackColor = Color.FromArgb(30, 30, 30);
            btnChangePath.FlatAppearance.BorderColor = Color.DimGray;
            btnChangePath.FlatStyle = FlatStyle.Flat;
            btnChangePath.Font = new Font("Segoe UI", 12F);
            btnChangePath.ForeColor = Color.White;
            btnChangePath.Location = new Point(668, 17);
            btnChangePath.Margin = new Padding(4, 3, 4, 3);
            btnChangePath.Name = "btnChangePath";
            btnChangePath.Size = new Size(119, 47);
            btnChangePath.TabIndex = 7;
            btnChangePath.Text = "TSC Pfad";
            btnChangePath.UseVisualStyleBackColor = false;
            // 
            // groupBoxInfo
            // 
            groupBoxInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBoxInfo.BackColor = Color.FromArgb(45, 45, 48);
            groupBoxInfo.Controls.Add(btnDownload);
            groupBoxInfo.Controls.Add(flowLayoutPanel1);
            groupBoxInfo.Controls.Add(pictureBox1);
            groupBoxInfo.Controls.Add(labelTitle);
            groupBoxInfo.FlatStyle = FlatStyle.Flat;
            groupBoxInfo.Font = new Font("Arial", 15F);
            groupBoxInfo.ForeColor = Color.White;
            groupBoxInfo.Location = new Point(298, 85);
            groupBoxInfo.Margin = new Padding(2);
            groupBoxInfo.MaximumSize = new Size(4762, 492);
            groupBoxInfo.Name = "groupBoxInfo";
            groupBoxInfo.Padding = new Padding(2);
            groupBoxInfo.Size = new Size(607, 491);
            groupBoxInfo.TabIndex = 8;
            groupBoxInfo.TabStop = false;
            groupBoxInfo.Text = "Informationen";
            groupBoxInfo.Visible = false;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            flowLayoutPanel1.Controls.Add(labelVersions);
            flowLayoutPanel1.Controls.Add(comboBoxVersions);
            flowLayoutPanel1.Controls.Add(labelManuals);
            flowLayoutPanel1.Controls.Add(listBoxManuals);
            flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel1.Location = new Point(9, 87);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(315, 388);
            flowLayoutPanel1.TabIndex = 6;
            // 
            // labelVersions
            // 
            labelVersions.AutoSize = true;
            labelVersions.Location = new Point(2, 0);
            labelVersions.Margin = new Padding(2, 0, 2, 0);
            labelVersions.Name = "labelVersions";
            labelVersions.Size = new Size(152, 23);
            labelVersions.TabIndex = 20;
            labelVersions.Text = "Versionauswahl:";
            // 
            // comboBoxVersions
            // 
            comboBoxVersions.BackColor = Color.FromArgb(64, 64, 64);
            comboBoxVersions.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxVersions.FlatStyle = FlatStyle.Flat;
            comboBoxVersions.ForeColor = Color.White;
            comboBoxVersions.FormattingEnabled = true;
            comboBoxVersions.Location = new Point(2, 25);
            comboBoxVersions.Margin = new Padding(2);
            comboBoxVersions.Name = "comboBoxVersions";
            comboBoxVersions.Size = new Size(131, 31);
            comboBoxVersions.TabIndex = 2;
            // 
            // labelManuals
            // 
            labelManuals.AutoSize = true;
            labelManuals.Location = new Point(3, 58);
            labelManuals.Name = "labelManuals";
            labelManuals.Size = new Size(115, 23);
            labelManuals.TabIndex = 5;
            labelManuals.Text = "Dokumente:";
            // 
            // listBoxManuals
            // 
            listBoxManuals.BackColor = Color.FromArgb(64, 64, 64);
            listBoxManuals.BorderStyle = BorderStyle.FixedSingle;
            listBoxManuals.Font = new Font("Arial", 15F);
            listBoxManuals.ForeColor = Color.White;
            listBoxManuals.ItemHeight = 23;
            listBoxManuals.Location = new Point(2, 83);
            listBoxManuals.Margin = new Padding(2);
            listBoxManuals.Name = "listBoxManuals";
            listBoxManuals.Size = new Size(314, 186);
            listBoxManuals.TabIndex = 3;
            listBoxManuals.DoubleClick += listBoxManuals_DoubleClick;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.Location = new Point(331, 30);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(263, 445);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 4;
            pictureBox1.TabStop = false;
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Location = new Point(9, 21);
            labelTitle.Margin = new Padding(2, 0, 2, 0);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(0, 23);
            labelTitle.TabIndex = 0;
            // 
            // logout
            // 
            logout.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            logout.BackColor = Color.FromArgb(30, 30, 30);
            logout.FlatAppearance.BorderColor = Color.DimGray;
            logout.FlatStyle = FlatStyle.Flat;
            logout.Font = new Font("Segoe UI", 12F);
            logout.ForeColor = Color.White;
            logout.Location = new Point(795, 17);
            logout.Margin = new Padding(4, 3, 4, 3);
            logout.Name = "logout";
            logout.Size = new Size(119, 47);
            logout.TabIndex = 9;
            logout.Text = "Abmelden";
            logout.UseVisualStyleBackColor = false;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.FromArgb(45, 45, 48);
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(versionLabel);
            panel1.Controls.Add(pictureBox2);
            panel1.Controls.Add(logout);
            panel1.Controls.Add(btnChangePath);
            panel1.Controls.Add(btnListFolders);
            panel1.Location = new Point(0, -3);
            panel1.Name = "panel1";
            panel1.Size = new Size(929, 82);
            panel1.TabIndex = 10;
            // 
            // versionLabel
            // 
            versionLabel.AutoSize = true;
            versionLabel.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            versionLabel.ForeColor = SystemColors.ControlLightLight;
            versionLabel.Location = new Point(361, 38);
            versionLabel.Name = "versionLabel";
            versionLabel.Size = new Size(0, 32);
            versionLabel.TabIndex = 11;
            // 
            // pictureBox2
            // 
            pictureBox2.BackgroundImage = (Image)resources.GetObject("pictureBox2.BackgroundImage");
            pictureBox2.BackgroundImageLayout = ImageLayout.Zoom;
            pictureBox2.Location = new Point(14, 14);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(348, 56);
            pictureBox2.TabIndex = 10;
            pictureBox2.TabStop = false;
            // 
            // labelProgress
            // 
            labelProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            labelProgress.AutoSize = true;
            labelProgress.BackColor = Color.Transparent;
            labelProgress.FlatStyle = FlatStyle.Flat;
            labelProgress.Font = new Font("Arial", 12F);
            labelProgress.ForeColor = SystemColors.ControlLightLight;
            labelProgress.Location = new Point(15, 629);
            labelProgress.Name = "labelProgress";
            labelProgress.Size = new Size(31, 18);
            labelProgress.TabIndex = 11;
            labelProgress.Text = "0%";
            // 
            // Main
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.FromArgb(32, 32, 32);
            ClientSize = new Size(931, 699);
            Controls.Add(labelProgress);
            Controls.Add(panel1);
            Controls.Add(groupBoxInfo);
            Controls.Add(listBoxConsole);
            Controls.Add(progressBar1);
            Controls.Add(listBoxFolders);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4, 3, 4, 3);
            MaximumSize = new Size(9519, 11084);
            MinimumSize = new Size(947, 691);
            Name = "Main";
            Text = "MINEZA Addon Manager";
            groupBoxInfo.ResumeLayout(false);
            groupBoxInfo.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnDownload;
        private Button btnListFolders;
        private ListBox listBoxFolders;
        private ProgressBar progressBar1;
        private ListBox listBoxConsole;
        private Button btnChangePath;
        private GroupBox groupBoxInfo;
        private Label labelTitle;
        private Label labelVersions;
        private ComboBox comboBoxVersions;
        private ListBox listBoxManuals;
        private PictureBox pictureBox1;
        private Label labelManuals;
        private Button logout;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private Label labelProgress;
        private PictureBox pictureBox2;
        private Label versionLabel;
    }
}
