/*
 * Lays out the borderless window and its hidden panel with a Dismiss button.
 */
using System.Drawing;
using System.Windows.Forms;
namespace RaldeLia {
    public partial class NotifyForm : Form {
        private Button dismissButton;
        private Panel actionsPanel;
        private void InitializeComponent() {
            this.dismissButton = new Button();
            this.actionsPanel = new Panel();
            this.actionsPanel.SuspendLayout();
            this.SuspendLayout();
            // dismissButton
            this.dismissButton.Anchor = AnchorStyles.None;
            this.dismissButton.BackColor = Color.White;
            this.dismissButton.FlatStyle = FlatStyle.Flat;
            this.dismissButton.ForeColor = Color.Black;
            this.dismissButton.Location = new Point(740, 25);
            this.dismissButton.Margin = new Padding(4, 5, 4, 5);
            this.dismissButton.Name = "dismissButton";
            this.dismissButton.Size = new Size(124, 65);
            this.dismissButton.TabIndex = 1;
            this.dismissButton.Text = "Dismiss";
            this.dismissButton.UseVisualStyleBackColor = false;
            this.dismissButton.Paint += new PaintEventHandler(dismissButton_Paint);
            this.dismissButton.MouseClick += new MouseEventHandler(this.dismissButton_MouseClick);
            this.dismissButton.MouseLeave += dismissButton_MouseLeave;
            this.dismissButton.MouseHover += dismissButton_MouseHover;
            // actionsPanel
            this.actionsPanel.BackColor = Color.White;
            this.actionsPanel.Controls.Add(this.dismissButton);
            this.actionsPanel.Dock = DockStyle.Bottom;
            this.actionsPanel.ForeColor = Color.Gray;
            this.actionsPanel.Location = new Point(0, 695);
            this.actionsPanel.Margin = new Padding(4, 5, 4, 5);
            this.actionsPanel.Name = "actionsPanel";
            this.actionsPanel.Size = new Size(900, 114);
            this.actionsPanel.TabIndex = 2;
            this.actionsPanel.Visible = false;
            this.actionsPanel.Paint += new PaintEventHandler(actionsPanel_Paint);
            this.actionsPanel.MouseLeave += actionsPanel_MouseLeave;
            this.actionsPanel.MouseHover += actionsPanel_MouseHover;
            // NotifyForm
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new Size(950, 809);
            this.Controls.Add(this.actionsPanel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Northwind MDR Notify";
            this.Icon = Resource1.CovalenceIcon;
            this.MouseLeave += NotifyForm_MouseLeave;
            this.MouseHover += NotifyForm_MouseHover;
            this.actionsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
