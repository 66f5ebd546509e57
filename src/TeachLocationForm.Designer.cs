namespace CameraRegistrationGui
{
    partial class TeachLocationForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TeachLocationForm));
            this.headerLabel = new System.Windows.Forms.Label();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.CloseButton1 = new CustomButton();
            this.LeftPanel = new System.Windows.Forms.Panel();
            this.RightPanel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.BtnClose = new System.Windows.Forms.Button();
            this.BtnUndo = new System.Windows.Forms.Button();
            this.instructionLabel1 = new System.Windows.Forms.Label();
            this.newFiducialLocation1 = new System.Windows.Forms.Label();
            this.fidLocationLabel1 = new System.Windows.Forms.Label();
            this.carriageLabel1 = new System.Windows.Forms.Label();
            this.videoPictureBox = new System.Windows.Forms.PictureBox();
            this.nextButton = new System.Windows.Forms.Button();
            this.captureButton = new System.Windows.Forms.Button();
            this.statusLabel1 = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.teachPictureBox = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.HeaderPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.videoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teachPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            this.headerLabel.AutoSize = true;
            this.headerLabel.BackColor = System.Drawing.Color.Transparent;
            this.headerLabel.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.headerLabel.Location = new System.Drawing.Point(308, 8);
            this.headerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(60, 18);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Header";
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.LightGray;
            this.HeaderPanel.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.red_bar_100_repeat;
            this.HeaderPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.HeaderPanel.Controls.Add(this.headerLabel);
            this.HeaderPanel.Controls.Add(this.CloseButton1);
            this.HeaderPanel.Location = new System.Drawing.Point(14, -2);
            this.HeaderPanel.Margin = new System.Windows.Forms.Padding(4);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(762, 30);
            this.HeaderPanel.TabIndex = 27;
            // 
            // CloseButton1
            // 
            this.CloseButton1.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.btn_close;
            this.CloseButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.CloseButton1.Clicked = false;
            this.CloseButton1.DisableImage = null;
            this.CloseButton1.FHMargin = 8;
            this.CloseButton1.FVMargin = 4;
            this.CloseButton1.HoverImage = global::CameraRegistrationGui.Properties.Resources.btn_close_over;
            this.CloseButton1.Image = global::CameraRegistrationGui.Properties.Resources.btn_close2;
            this.CloseButton1.ImageSize = new System.Drawing.Point(0, 0);
            this.CloseButton1.Location = new System.Drawing.Point(745, 12);
            this.CloseButton1.MMargin = 4;
            this.CloseButton1.MouseOver = false;
            this.CloseButton1.MRadius = 12;
            this.CloseButton1.Name = "CloseButton1";
            this.CloseButton1.PressImage = global::CameraRegistrationGui.Properties.Resources.btn_close_press;
            this.CloseButton1.Size = new System.Drawing.Size(13, 13);
            this.CloseButton1.TabIndex = 51;
            this.CloseButton1.ToolTipCaption = "Close";
            this.CloseButton1.UseVisualStyleBackColor = true;
            this.CloseButton1.Click += new System.EventHandler(this.CloseButton1_Click);
            // 
            // LeftPanel
            // 
            this.LeftPanel.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.red_bar_left;
            this.LeftPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.LeftPanel.Location = new System.Drawing.Point(0, 0);
            this.LeftPanel.Margin = new System.Windows.Forms.Padding(4);
            this.LeftPanel.Name = "LeftPanel";
            this.LeftPanel.Size = new System.Drawing.Size(15, 30);
            this.LeftPanel.TabIndex = 32;
            // 
            // RightPanel
            // 
            this.RightPanel.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.red_bar_right;
            this.RightPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.RightPanel.Location = new System.Drawing.Point(1180, 0);
            this.RightPanel.Margin = new System.Windows.Forms.Padding(4);
            this.RightPanel.Name = "RightPanel";
            this.RightPanel.Size = new System.Drawing.Size(18, 37);
            this.RightPanel.TabIndex = 33;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.BtnClose);
            this.groupBox1.Controls.Add(this.BtnUndo);
            this.groupBox1.Controls.Add(this.instructionLabel1);
            this.groupBox1.Controls.Add(this.newFiducialLocation1);
            this.groupBox1.Controls.Add(this.fidLocationLabel1);
            this.groupBox1.Controls.Add(this.carriageLabel1);
            this.groupBox1.Controls.Add(this.videoPictureBox);
            this.groupBox1.Controls.Add(this.nextButton);
            this.groupBox1.Controls.Add(this.captureButton);
            this.groupBox1.Controls.Add(this.statusLabel1);
            this.groupBox1.Controls.Add(this.saveButton);
            this.groupBox1.Controls.Add(this.teachPictureBox);
            this.groupBox1.Location = new System.Drawing.Point(10, 30);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(752, 740);
            this.groupBox1.TabIndex = 52;
            this.groupBox1.TabStop = false;
            // 
            // BtnClose
            // 
            this.BtnClose.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.BtnClose.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.med_rect_but_normal;
            this.BtnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnClose.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnClose.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.BtnClose.Location = new System.Drawing.Point(543, 704);
            this.BtnClose.Margin = new System.Windows.Forms.Padding(4);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(186, 29);
            this.BtnClose.TabIndex = 78;
            this.BtnClose.Text = "Close";
            this.BtnClose.UseVisualStyleBackColor = false;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // BtnUndo
            // 
            this.BtnUndo.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.BtnUndo.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.med_rect_but_normal;
            this.BtnUndo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnUndo.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.BtnUndo.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnUndo.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.BtnUndo.Location = new System.Drawing.Point(543, 659);
            this.BtnUndo.Margin = new System.Windows.Forms.Padding(4);
            this.BtnUndo.Name = "BtnUndo";
            this.BtnUndo.Size = new System.Drawing.Size(186, 29);
            this.BtnUndo.TabIndex = 77;
            this.BtnUndo.Text = "Undo";
            this.BtnUndo.UseVisualStyleBackColor = false;
            this.BtnUndo.Click += new System.EventHandler(this.BtnUndo_Click);
            // 
            // instructionLabel1
            // 
            this.instructionLabel1.AutoSize = true;
            this.instructionLabel1.BackColor = System.Drawing.Color.Transparent;
            this.instructionLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.instructionLabel1.Location = new System.Drawing.Point(28, 635);
            this.instructionLabel1.Name = "instructionLabel1";
            this.instructionLabel1.Size = new System.Drawing.Size(40, 13);
            this.instructionLabel1.TabIndex = 76;
            this.instructionLabel1.Text = "Status:";
            // 
            // newFiducialLocation1
            // 
            this.newFiducialLocation1.AutoSize = true;
            this.newFiducialLocation1.BackColor = System.Drawing.Color.Transparent;
            this.newFiducialLocation1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.newFiducialLocation1.Location = new System.Drawing.Point(28, 606);
            this.newFiducialLocation1.Name = "newFiducialLocation1";
            this.newFiducialLocation1.Size = new System.Drawing.Size(141, 13);
            this.newFiducialLocation1.TabIndex = 75;
            this.newFiducialLocation1.Text = "New Fiducial Location: ";
            // 
            // fidLocationLabel1
            // 
            this.fidLocationLabel1.AutoSize = true;
            this.fidLocationLabel1.BackColor = System.Drawing.Color.Transparent;
            this.fidLocationLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fidLocationLabel1.Location = new System.Drawing.Point(28, 571);
            this.fidLocationLabel1.Name = "fidLocationLabel1";
            this.fidLocationLabel1.Size = new System.Drawing.Size(112, 13);
            this.fidLocationLabel1.TabIndex = 74;
            this.fidLocationLabel1.Text = "Fiducial Location: ";
            // 
            // carriageLabel1
            // 
            this.carriageLabel1.AutoSize = true;
            this.carriageLabel1.BackColor = System.Drawing.Color.Transparent;
            this.carriageLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.carriageLabel1.Location = new System.Drawing.Point(28, 536);
            this.carriageLabel1.Name = "carriageLabel1";
            this.carriageLabel1.Size = new System.Drawing.Size(115, 13);
            this.carriageLabel1.TabIndex = 73;
            this.carriageLabel1.Text = "Carriage Location: ";
            // 
            // videoPictureBox
            // 
            this.videoPictureBox.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.videoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.videoPictureBox.Location = new System.Drawing.Point(27, 30);
            this.videoPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.videoPictureBox.Name = "videoPictureBox";
            this.videoPictureBox.Size = new System.Drawing.Size(704, 480);
            this.videoPictureBox.TabIndex = 70;
            this.videoPictureBox.TabStop = false;
            // 
            // nextButton
            // 
            this.nextButton.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.nextButton.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.med_rect_but_normal;
            this.nextButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.nextButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nextButton.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.nextButton.Location = new System.Drawing.Point(544, 523);
            this.nextButton.Margin = new System.Windows.Forms.Padding(4);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(186, 29);
            this.nextButton.TabIndex = 72;
            this.nextButton.Text = "Goto Registration Mark";
            this.nextButton.UseVisualStyleBackColor = false;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // captureButton
            // 
            this.captureButton.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.captureButton.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.med_rect_but_normal;
            this.captureButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.captureButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.captureButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.captureButton.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.captureButton.Location = new System.Drawing.Point(543, 569);
            this.captureButton.Margin = new System.Windows.Forms.Padding(4);
            this.captureButton.Name = "captureButton";
            this.captureButton.Size = new System.Drawing.Size(186, 29);
            this.captureButton.TabIndex = 71;
            this.captureButton.Text = "Capture Location";
            this.captureButton.UseVisualStyleBackColor = false;
            this.captureButton.Click += new System.EventHandler(this.captureButton_Click);
            // 
            // statusLabel1
            // 
            this.statusLabel1.AutoSize = true;
            this.statusLabel1.BackColor = System.Drawing.Color.Transparent;
            this.statusLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel1.Location = new System.Drawing.Point(26, 700);
            this.statusLabel1.Name = "statusLabel1";
            this.statusLabel1.Size = new System.Drawing.Size(47, 13);
            this.statusLabel1.TabIndex = 69;
            this.statusLabel1.Text = "Status:";
            // 
            // saveButton
            // 
            this.saveButton.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.saveButton.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.med_rect_but_normal;
            this.saveButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.saveButton.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.saveButton.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.saveButton.Location = new System.Drawing.Point(543, 614);
            this.saveButton.Margin = new System.Windows.Forms.Padding(4);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(186, 29);
            this.saveButton.TabIndex = 68;
            this.saveButton.Text = "Save New Locations";
            this.saveButton.UseVisualStyleBackColor = false;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // teachPictureBox
            // 
            this.teachPictureBox.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.teachPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.teachPictureBox.Location = new System.Drawing.Point(27, 30);
            this.teachPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.teachPictureBox.Name = "teachPictureBox";
            this.teachPictureBox.Size = new System.Drawing.Size(704, 480);
            this.teachPictureBox.TabIndex = 67;
            this.teachPictureBox.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Maroon;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Location = new System.Drawing.Point(1, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(6, 750);
            this.panel1.TabIndex = 53;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Maroon;
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Location = new System.Drawing.Point(767, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(6, 752);
            this.panel2.TabIndex = 55;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Maroon;
            this.panel3.Location = new System.Drawing.Point(1, 775);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(776, 6);
            this.panel3.TabIndex = 54;
            // 
            // TeachLocationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::CameraRegistrationGui.Properties.Resources.bg_mainpanel;
            this.ClientSize = new System.Drawing.Size(774, 782);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.RightPanel);
            this.Controls.Add(this.LeftPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TeachLocationForm";
            this.Text = "Engraver Camera Station";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.TeachLocationForm_Load);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.videoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teachPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.Panel LeftPanel;
        private System.Windows.Forms.Panel RightPanel;
        private System.Windows.Forms.Label headerLabel;
        private CustomButton CloseButton1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label instructionLabel1;
        private System.Windows.Forms.Label newFiducialLocation1;
        private System.Windows.Forms.Label fidLocationLabel1;
        private System.Windows.Forms.Label carriageLabel1;
        private System.Windows.Forms.PictureBox videoPictureBox;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button captureButton;
        private System.Windows.Forms.Label statusLabel1;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.PictureBox teachPictureBox;
        private System.Windows.Forms.Button BtnUndo;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button BtnClose;
    }
}
