namespace Agilent.SA.Utility
{
    partial class UacGuidanceForm
    {

        private System.ComponentModel.IContainer components;

 

        #region Windows Form Designer generated code


        private void InitializeComponent()
        {
            this._warningPicBox = new System.Windows.Forms.PictureBox();
            this._mainMsg = new System.Windows.Forms.Label();
            this._okBtn = new System.Windows.Forms.Button();
            this._cancelBtn = new System.Windows.Forms.Button();
            this._supplementalMsg = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._warningPicBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _warningPicBox
            // 
            this._warningPicBox.Location = new System.Drawing.Point(14, 14);
            this._warningPicBox.Name = "_warningPicBox";
            this._warningPicBox.Size = new System.Drawing.Size(37, 37);
            this._warningPicBox.TabIndex = 0;
            this._warningPicBox.TabStop = false;
            // 
            // _mainMsg
            // 
            this._mainMsg.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._mainMsg.Location = new System.Drawing.Point(58, 10);
            this._mainMsg.Name = "_mainMsg";
            this._mainMsg.Size = new System.Drawing.Size(398, 50);
            this._mainMsg.TabIndex = 1;
            this._mainMsg.Text = "from resource file";
            // 
            // _okBtn
            // 
            this._okBtn.Font = new System.Drawing.Font("Arial", 9F);
            this._okBtn.Location = new System.Drawing.Point(141, 120);
            this._okBtn.Name = "_okBtn";
            this._okBtn.Size = new System.Drawing.Size(85, 26);
            this._okBtn.TabIndex = 1;
            this._okBtn.Text = "OK";
            this._okBtn.UseVisualStyleBackColor = true;
            this._okBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // _cancelBtn
            // 
            this._cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelBtn.Font = new System.Drawing.Font("Arial", 9F);
            this._cancelBtn.Location = new System.Drawing.Point(248, 120);
            this._cancelBtn.Name = "_cancelBtn";
            this._cancelBtn.Size = new System.Drawing.Size(85, 26);
            this._cancelBtn.TabIndex = 2;
            this._cancelBtn.Text = "Cancel";
            this._cancelBtn.UseVisualStyleBackColor = true;
            this._cancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // _supplementalMsg
            // 
            this._supplementalMsg.Font = new System.Drawing.Font("Arial", 9F);
            this._supplementalMsg.Location = new System.Drawing.Point(58, 68);
            this._supplementalMsg.Name = "_supplementalMsg";
            this._supplementalMsg.Size = new System.Drawing.Size(398, 50);
            this._supplementalMsg.TabIndex = 1;
            this._supplementalMsg.Text = "from resource file";
            // 
            // UacGuidanceForm
            // 
            this.AcceptButton = this._okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelBtn;
            this.ClientSize = new System.Drawing.Size(470, 158);
            this.Controls.Add(this._cancelBtn);
            this.Controls.Add(this._okBtn);
            this.Controls.Add(this._supplementalMsg);
            this.Controls.Add(this._mainMsg);
            this.Controls.Add(this._warningPicBox);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UacGuidanceForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TermXSA";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.UacGuidanceForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this._warningPicBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox _warningPicBox;
        private System.Windows.Forms.Label _mainMsg;
        private System.Windows.Forms.Button _okBtn;
        private System.Windows.Forms.Button _cancelBtn;
        private System.Windows.Forms.Label _supplementalMsg;
    }
}
