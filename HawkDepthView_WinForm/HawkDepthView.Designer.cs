namespace HawkDepthView_WinForm
{
    partial class HawkDepthView
    {
        private System.ComponentModel.IContainer components = null;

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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.startRecord = new System.Windows.Forms.Button();
            this.SavePicture = new System.Windows.Forms.Button();
            this.stopRecord = new System.Windows.Forms.Button();
            this.preView = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(4, 50);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(400, 640);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // startRecord
            // 
            this.startRecord.Location = new System.Drawing.Point(12, 12);
            this.startRecord.Name = "startRecord";
            this.startRecord.Size = new System.Drawing.Size(92, 32);
            this.startRecord.TabIndex = 1;
            this.startRecord.Text = "Start Record";
            this.startRecord.UseVisualStyleBackColor = true;
            this.startRecord.Click += new System.EventHandler(this.startRecord_Click);
            // 
            // SavePicture
            // 
            this.SavePicture.Location = new System.Drawing.Point(307, 12);
            this.SavePicture.Name = "SavePicture";
            this.SavePicture.Size = new System.Drawing.Size(90, 32);
            this.SavePicture.TabIndex = 3;
            this.SavePicture.Text = "Save";
            this.SavePicture.UseVisualStyleBackColor = true;
            this.SavePicture.Click += new System.EventHandler(this.SavePicture_Click);
            // 
            // stopRecord
            // 
            this.stopRecord.Location = new System.Drawing.Point(110, 12);
            this.stopRecord.Name = "stopRecord";
            this.stopRecord.Size = new System.Drawing.Size(92, 32);
            this.stopRecord.TabIndex = 4;
            this.stopRecord.Text = "Stop Record";
            this.stopRecord.UseVisualStyleBackColor = true;
            this.stopRecord.Click += new System.EventHandler(this.stopRecord_Click);
            // 
            // preView
            // 
            this.preView.Location = new System.Drawing.Point(209, 12);
            this.preView.Name = "preView";
            this.preView.Size = new System.Drawing.Size(92, 32);
            this.preView.TabIndex = 5;
            this.preView.Text = "PreView";
            this.preView.UseVisualStyleBackColor = true;
            this.preView.Click += new System.EventHandler(this.preView_Click);
            // 
            // HawkDepthView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 691);
            this.Controls.Add(this.preView);
            this.Controls.Add(this.stopRecord);
            this.Controls.Add(this.SavePicture);
            this.Controls.Add(this.startRecord);
            this.Controls.Add(this.pictureBox1);
            this.Name = "HawkDepthView";
            this.Text = "HawkDepthView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HawkDepthView_FormClosing);
            this.Load += new System.EventHandler(this.HawkDepthView_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button startRecord;
        private System.Windows.Forms.Button SavePicture;
        private System.Windows.Forms.Button stopRecord;
        private System.Windows.Forms.Button preView;
    }
}
