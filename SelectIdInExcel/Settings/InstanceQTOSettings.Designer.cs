using System;
using System.Windows.Forms;
namespace SelectIdInExcel.Settings
{
    partial class InstanceQTOSettings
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstanceQTOSettings));
            this.browseTemplateButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.templatePathTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.exportNameTextBox = new System.Windows.Forms.TextBox();
            this.ParaName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Bip = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.ParaType = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.removeParamButton = new System.Windows.Forms.Button();
            this.addParamButton = new System.Windows.Forms.Button();
            this.deleteSettingsButton = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.newSettingsButton = new System.Windows.Forms.Button();
            this.copySettingsButton = new System.Windows.Forms.Button();
            this.selectSettingsComboBox = new System.Windows.Forms.ComboBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.openTemplateButton = new System.Windows.Forms.Button();
            this.copyTemplateButton = new System.Windows.Forms.Button();
            this.settingsListView = new SelectIdInExcel.Settings.MyListView();
            this.SuspendLayout();
            // 
            // browseTemplateButton
            // 
            this.browseTemplateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.browseTemplateButton.Location = new System.Drawing.Point(356, 60);
            this.browseTemplateButton.Name = "browseTemplateButton";
            this.browseTemplateButton.Size = new System.Drawing.Size(75, 30);
            this.browseTemplateButton.TabIndex = 16;
            this.browseTemplateButton.Text = "Browse";
            this.browseTemplateButton.UseVisualStyleBackColor = true;
            this.browseTemplateButton.Click += new System.EventHandler(this.browseTemplateButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(28, 66);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(99, 17);
            this.label4.TabIndex = 15;
            this.label4.Text = "Excel template";
            // 
            // templatePathTextBox
            // 
            this.templatePathTextBox.Location = new System.Drawing.Point(137, 64);
            this.templatePathTextBox.Name = "templatePathTextBox";
            this.templatePathTextBox.Size = new System.Drawing.Size(213, 22);
            this.templatePathTextBox.TabIndex = 14;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(28, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 17);
            this.label3.TabIndex = 13;
            this.label3.Text = "Export name";
            // 
            // exportNameTextBox
            // 
            this.exportNameTextBox.Location = new System.Drawing.Point(137, 20);
            this.exportNameTextBox.Name = "exportNameTextBox";
            this.exportNameTextBox.Size = new System.Drawing.Size(153, 22);
            this.exportNameTextBox.TabIndex = 12;
            this.exportNameTextBox.TextChanged += new System.EventHandler(this.exportNameTextBox_TextChanged);
            // 
            // ParaName
            // 
            this.ParaName.Text = "Parameter Name";
            this.ParaName.Width = 473;
            // 
            // Bip
            // 
            this.Bip.Text = "Built In Parameter";
            this.Bip.Width = 223;
            // 
            // ParaType
            // 
            this.ParaType.Text = "Type";
            this.ParaType.Width = 111;
            // 
            // removeParamButton
            // 
            this.removeParamButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.removeParamButton.Location = new System.Drawing.Point(200, 571);
            this.removeParamButton.Margin = new System.Windows.Forms.Padding(4);
            this.removeParamButton.Name = "removeParamButton";
            this.removeParamButton.Size = new System.Drawing.Size(167, 58);
            this.removeParamButton.TabIndex = 18;
            this.removeParamButton.Text = "Remove parameter";
            this.removeParamButton.UseVisualStyleBackColor = true;
            this.removeParamButton.Click += new System.EventHandler(this.removeParamButton_Click);
            // 
            // addParamButton
            // 
            this.addParamButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addParamButton.Location = new System.Drawing.Point(13, 571);
            this.addParamButton.Margin = new System.Windows.Forms.Padding(4);
            this.addParamButton.Name = "addParamButton";
            this.addParamButton.Size = new System.Drawing.Size(167, 58);
            this.addParamButton.TabIndex = 17;
            this.addParamButton.Text = "Add parameter";
            this.addParamButton.UseVisualStyleBackColor = true;
            this.addParamButton.Click += new System.EventHandler(this.addParamButton_Click);
            // 
            // deleteSettingsButton
            // 
            this.deleteSettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deleteSettingsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.deleteSettingsButton.Location = new System.Drawing.Point(1139, 64);
            this.deleteSettingsButton.Name = "deleteSettingsButton";
            this.deleteSettingsButton.Size = new System.Drawing.Size(75, 30);
            this.deleteSettingsButton.TabIndex = 23;
            this.deleteSettingsButton.Text = "Delete";
            this.deleteSettingsButton.UseVisualStyleBackColor = true;
            this.deleteSettingsButton.Click += new System.EventHandler(this.deleteSettingsButton_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(825, 26);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(143, 17);
            this.label5.TabIndex = 22;
            this.label5.Text = "Select export settings";
            this.label5.Click += new System.EventHandler(this.label5_Click);
            // 
            // newSettingsButton
            // 
            this.newSettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.newSettingsButton.Location = new System.Drawing.Point(977, 64);
            this.newSettingsButton.Name = "newSettingsButton";
            this.newSettingsButton.Size = new System.Drawing.Size(75, 30);
            this.newSettingsButton.TabIndex = 21;
            this.newSettingsButton.Text = "New";
            this.newSettingsButton.UseVisualStyleBackColor = true;
            this.newSettingsButton.Click += new System.EventHandler(this.newSettingsButton_Click);
            // 
            // copySettingsButton
            // 
            this.copySettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.copySettingsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.copySettingsButton.Location = new System.Drawing.Point(1058, 64);
            this.copySettingsButton.Name = "copySettingsButton";
            this.copySettingsButton.Size = new System.Drawing.Size(75, 30);
            this.copySettingsButton.TabIndex = 20;
            this.copySettingsButton.Text = "Copy";
            this.copySettingsButton.UseVisualStyleBackColor = true;
            this.copySettingsButton.Click += new System.EventHandler(this.copySettingsButton_Click);
            // 
            // selectSettingsComboBox
            // 
            this.selectSettingsComboBox.BackColor = System.Drawing.Color.White;
            this.selectSettingsComboBox.FormattingEnabled = true;
            this.selectSettingsComboBox.Location = new System.Drawing.Point(977, 22);
            this.selectSettingsComboBox.Name = "selectSettingsComboBox";
            this.selectSettingsComboBox.Size = new System.Drawing.Size(238, 24);
            this.selectSettingsComboBox.TabIndex = 19;
            this.selectSettingsComboBox.SelectedIndexChanged += new System.EventHandler(this.selectSettingsComboBox_SelectedIndexChanged);
            // 
            // saveButton
            // 
            this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.saveButton.Location = new System.Drawing.Point(536, 664);
            this.saveButton.Margin = new System.Windows.Forms.Padding(4);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(100, 28);
            this.saveButton.TabIndex = 24;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // openTemplateButton
            // 
            this.openTemplateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.openTemplateButton.Location = new System.Drawing.Point(518, 60);
            this.openTemplateButton.Name = "openTemplateButton";
            this.openTemplateButton.Size = new System.Drawing.Size(75, 30);
            this.openTemplateButton.TabIndex = 25;
            this.openTemplateButton.Text = "Open";
            this.openTemplateButton.UseVisualStyleBackColor = true;
            this.openTemplateButton.Click += new System.EventHandler(this.openTemplateButton_Click);
            // 
            // copyTemplateButton
            // 
            this.copyTemplateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.copyTemplateButton.Location = new System.Drawing.Point(437, 60);
            this.copyTemplateButton.Name = "copyTemplateButton";
            this.copyTemplateButton.Size = new System.Drawing.Size(75, 30);
            this.copyTemplateButton.TabIndex = 26;
            this.copyTemplateButton.Text = "Copy";
            this.copyTemplateButton.UseVisualStyleBackColor = true;
            this.copyTemplateButton.Click += new System.EventHandler(this.copyTemplateButton_Click);
            // 
            // settingsListView
            // 
            this.settingsListView.AllowDrop = true;
            this.settingsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ParaName,
            this.Bip,
            this.ParaType});
            this.settingsListView.LineAfter = -1;
            this.settingsListView.LineBefore = -1;
            this.settingsListView.Location = new System.Drawing.Point(13, 139);
            this.settingsListView.Margin = new System.Windows.Forms.Padding(4);
            this.settingsListView.MultiSelect = false;
            this.settingsListView.Name = "settingsListView";
            this.settingsListView.Size = new System.Drawing.Size(1083, 399);
            this.settingsListView.TabIndex = 11;
            this.settingsListView.UseCompatibleStateImageBehavior = false;
            this.settingsListView.View = System.Windows.Forms.View.Details;
            this.settingsListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.settingsListView_MouseDown);
            this.settingsListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.settingsListView_MouseMove);
            this.settingsListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.settingsListView_MouseUp);
            // 
            // InstanceQTOSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1244, 738);
            this.Controls.Add(this.settingsListView);
            this.Controls.Add(this.copyTemplateButton);
            this.Controls.Add(this.openTemplateButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.deleteSettingsButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.newSettingsButton);
            this.Controls.Add(this.copySettingsButton);
            this.Controls.Add(this.selectSettingsComboBox);
            this.Controls.Add(this.removeParamButton);
            this.Controls.Add(this.addParamButton);
            this.Controls.Add(this.browseTemplateButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.templatePathTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.exportNameTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InstanceQTOSettings";
            this.Text = "InstanceQTOSettings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private Button browseTemplateButton;
        private Label label4;
        private TextBox templatePathTextBox;
        private Label label3;
        private TextBox exportNameTextBox;
        private MyListView settingsListView;
        private ColumnHeader ParaName;
        private ColumnHeader Bip;
        private ColumnHeader ParaType;
        private Button removeParamButton;
        private Button addParamButton;
        private Button deleteSettingsButton;
        private Label label5;
        private Button newSettingsButton;
        private Button copySettingsButton;
        private ComboBox selectSettingsComboBox;
        private Button saveButton;
        private Button openTemplateButton;
        private Button copyTemplateButton;
    }
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public Guid Value { get; set; }
    }
}
