namespace RaldeLia
{
    partial class QueueInspector
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.transactionGrid = new System.Windows.Forms.DataGridView();
            this.idColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.timeoutColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colorColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.stateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.exitCodeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.transactionGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // transactionGrid
            // 
            this.transactionGrid.AllowUserToAddRows = false;
            this.transactionGrid.AllowUserToDeleteRows = false;
            this.transactionGrid.AutoGenerateColumns = false;
            this.transactionGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.transactionGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.idColumn,
            this.typeColumn,
            this.timeoutColumn,
            this.colorColumn,
            this.stateColumn,
            this.exitCodeColumn});
            this.transactionGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transactionGrid.Location = new System.Drawing.Point(0, 0);
            this.transactionGrid.Name = "transactionGrid";
            this.transactionGrid.ReadOnly = true;
            this.transactionGrid.Size = new System.Drawing.Size(720, 300);
            this.transactionGrid.TabIndex = 0;
            // 
            // idColumn
            // 
            this.idColumn.DataPropertyName = "Id";
            this.idColumn.HeaderText = "Id";
            this.idColumn.Name = "idColumn";
            // 
            // typeColumn
            // 
            this.typeColumn.DataPropertyName = "Type";
            this.typeColumn.HeaderText = "Type";
            this.typeColumn.Name = "typeColumn";
            // 
            // timeoutColumn
            // 
            this.timeoutColumn.DataPropertyName = "Timeout";
            this.timeoutColumn.HeaderText = "Timeout";
            this.timeoutColumn.Name = "timeoutColumn";
            // 
            // colorColumn
            // 
            this.colorColumn.DataPropertyName = "IconColor";
            this.colorColumn.HeaderText = "Color";
            this.colorColumn.Name = "colorColumn";
            // 
            // stateColumn
            // 
            this.stateColumn.DataPropertyName = "State";
            this.stateColumn.HeaderText = "State";
            this.stateColumn.Name = "stateColumn";
            // 
            // exitCodeColumn
            // 
            this.exitCodeColumn.DataPropertyName = "ExitCode";
            this.exitCodeColumn.HeaderText = "Exit Code";
            this.exitCodeColumn.Name = "exitCodeColumn";
            // 
            // QueueInspector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(720, 300);
            this.Controls.Add(this.transactionGrid);
            this.Icon = Resource1.CovalenceIcon;
            this.Name = "QueueInspector";
            this.Text = "Queue Inspector";
            ((System.ComponentModel.ISupportInitialize)(this.transactionGrid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView transactionGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn idColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn typeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn timeoutColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn colorColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn stateColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn exitCodeColumn;
    }
}
