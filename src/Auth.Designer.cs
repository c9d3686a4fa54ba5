namespace MelviTor
{
    partial class Auth
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox emailTextBox;
        private System.Windows.Forms.Label labelPasswort;
        private System.Windows.Forms.TextBox passwortTextBox;
        private System.Windows.Forms.Button anmeldenButton;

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
            labelEmail = new Label();
            emailTextBox = new TextBox();
            labelPasswort = new Label();
            passwortTextBox = new TextBox();
            anmeldenButton = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = SystemColors.ControlLightLight;
            label1.Location = new Point(25, 20);
            label1.Name = "label1";
            label1.Size = new Size(160, 48);
            label1.TabIndex = 0;
            label1.Text = "Anmelden";
            // 
            // labelEmail
            // 
            labelEmail.AutoSize = true;
            labelEmail.Font = new Font("Arial", 12F);
            labelEmail.ForeColor = SystemColors.ControlLightLight;
            labelEmail.Location = new Point(25, 88);
            labelEmail.Name = "labelEmail";
            labelEmail.Size = new Size(60, 18);
            labelEmail.TabIndex = 1;
            labelEmail.Text = "E-Mail";
            // 
            // emailTextBox
            // 
            emailTextBox.BackColor = Color.FromArgb(45, 45, 48);
            emailTextBox.BorderStyle = BorderStyle.FixedSingle;
            emailTextBox.Font = new Font("Arial", 12F);
            emailTextBox.ForeColor = SystemColors.ControlLightLight;
            emailTextBox.Location = new Point(25, 112);
            emailTextBox.Name = "emailTextBox";
            emailTextBox.Size = new Size(400, 26);
            emailTextBox.TabIndex = 2;
            // 
            // labelPasswort
            // 
            labelPasswort.AutoSize = true;
            labelPasswort.Font = new Font("Arial", 12F);
            labelPasswort.ForeColor = SystemColors.ControlLightLight;
            labelPasswort.Location = new Point(25, 158);
            labelPasswort.Name = "labelPasswort";
            labelPasswort.Size = new Size(80, 18);
            labelPasswort.TabIndex = 3;
            labelPasswort.Text = "Passwort";
            // 
            // passwortTextBox
            // 
            passwortTextBox.BackColor = Color.FromArgb(45, 45, 48);
            passwortTextBox.BorderStyle = BorderStyle.FixedSingle;
            passwortTextBox.Font = new Font("Arial", 12F);
            passwortTextBox.ForeColor = SystemColors.ControlLightLight;
            passwortTextBox.Location = new Point(25, 182);
            passwortTextBox.Name = "passwortTextBox";
            passwortTextBox.Size = new Size(400, 26);
            passwortTextBox.TabIndex = 4;
            passwortTextBox.UseSystemPasswordChar = true;
            // 
            // anmeldenButton
            // 
            anmeldenButton.FlatStyle = FlatStyle.Flat;
            anmeldenButton.Font = new Font("Arial", 18F);
            anmeldenButton.ForeColor = SystemColors.ControlLightLight;
            anmeldenButton.Location = new Point(175, 240);
            anmeldenButton.Name = "anmeldenButton";
            anmeldenButton.Size = new Size(250, 67);
            anmeldenButton.TabIndex = 5;
            anmeldenButton.Text = "Anmelden";
            anmeldenButton.UseVisualStyleBackColor = true;
            // 
            // Auth
            // 
            AcceptButton = anmeldenButton;
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(32, 32, 32);
            ClientSize = new Size(450, 330);
            Controls.Add(anmeldenButton);
            Controls.Add(passwortTextBox);
            Controls.Add(labelPasswort);
            Controls.Add(emailTextBox);
            Controls.Add(labelEmail);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "Auth";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Anmeldung";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
