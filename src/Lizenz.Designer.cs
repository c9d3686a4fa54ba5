namespace MelviTor
{
    partial class Lizenz
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RichTextBox lizenzTextBox;
        private System.Windows.Forms.Button acceptButton;
        private System.Windows.Forms.Button cancelButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Lizenz));
            label1 = new Label();
            lizenzTextBox = new RichTextBox();
            acceptButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = SystemColors.ControlLightLight;
            label1.Location = new Point(25, 20);
            label1.Name = "label1";
            label1.Size = new Size(327, 48);
            label1.TabIndex = 0;
            label1.Text = "Lizenzvereinbarung";
            // 
            // lizenzTextBox
            // 
            lizenzTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lizenzTextBox.BackColor = Color.FromArgb(45, 45, 48);
            lizenzTextBox.BorderStyle = BorderStyle.FixedSingle;
            lizenzTextBox.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lizenzTextBox.ForeColor = SystemColors.ControlLightLight;
            lizenzTextBox.Location = new Point(25, 88);
            lizenzTextBox.Name = "lizenzTextBox";
            lizenzTextBox.Size = new Size(1238, 582);
            lizenzTextBox.TabIndex = 1;
            lizenzTextBox.Text = "Endbenutzer-Lizenzvereinbarung (EULA) für den Software-Produktinstaller";
            // 
            // acceptButton
            // 
            acceptButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            acceptButton.FlatStyle = FlatStyle.Flat;
            acceptButton.Font = new Font("Arial", 18F);
            acceptButton.ForeColor = SystemColors.ControlLightLight;
            acceptButton.Location = new Point(1013, 710);
            acceptButton.Name = "acceptButton";
            acceptButton.Size = new Size(250, 67);
            acceptButton.TabIndex = 2;
            acceptButton.Text = "Zustimmen";
            acceptButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.Font = new Font("Arial", 18F);
            cancelButton.ForeColor = SystemColors.ControlLightLight;
            cancelButton.Location = new Point(25, 710);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(250, 67);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Abbrechen";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // Lizenz
            // 
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(32, 32, 32);
            ClientSize = new Size(1288, 811);
            Controls.Add(cancelButton);
            Controls.Add(acceptButton);
            Controls.Add(lizenzTextBox);
            Controls.Add(label1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Lizenz";
            Text = "Lizenzvereinbarung";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
