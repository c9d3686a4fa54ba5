namespace MelviTor
{
    partial class Erweiterungen
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox erweiterungenListBox;
        private System.Windows.Forms.Button weiterButton;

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
            label1 = new Label();
            erweiterungenListBox = new CheckedListBox();
            weiterButton = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = SystemColors.ControlLightLight;
            label1.Location = new Point(25, 20);
            label1.Name = "label1";
            label1.Size = new Size(200, 48);
            label1.TabIndex = 0;
            label1.Text = "Erweiterungen";
            // 
            // erweiterungenListBox
            // 
            erweiterungenListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            erweiterungenListBox.BackColor = Color.FromArgb(45, 45, 48);
            erweiterungenListBox.BorderStyle = BorderStyle.FixedSingle;
            erweiterungenListBox.CheckOnClick = true;
            erweiterungenListBox.DisplayMember = "DisplayName";
            erweiterungenListBox.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            erweiterungenListBox.ForeColor = SystemColors.ControlLightLight;
            erweiterungenListBox.Location = new Point(25, 88);
            erweiterungenListBox.Name = "erweiterungenListBox";
            erweiterungenListBox.Size = new Size(450, 250);
            erweiterungenListBox.TabIndex = 1;
            // 
            // weiterButton
            // 
            weiterButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            weiterButton.FlatStyle = FlatStyle.Flat;
            weiterButton.Font = new Font("Arial", 18F);
            weiterButton.ForeColor = SystemColors.ControlLightLight;
            weiterButton.Location = new Point(225, 360);
            weiterButton.Name = "weiterButton";
            weiterButton.Size = new Size(250, 67);
            weiterButton.TabIndex = 2;
            weiterButton.Text = "Weiter";
            weiterButton.UseVisualStyleBackColor = true;
            // 
            // Erweiterungen
            // 
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(32, 32, 32);
            ClientSize = new Size(500, 450);
            Controls.Add(weiterButton);
            Controls.Add(erweiterungenListBox);
            Controls.Add(label1);
            Name = "Erweiterungen";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Erweiterungen";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
