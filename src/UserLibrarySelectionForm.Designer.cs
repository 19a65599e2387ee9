partial class UserLibrarySelectionForm
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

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
        if (disposing && (copyFromFs != null))
            copyFromFs.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.listBoxLibraries = new System.Windows.Forms.ListBox();
        this.label1 = new System.Windows.Forms.Label();
        this.buttonOk = new System.Windows.Forms.Button();
        this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
        this.linkExtractionPath = new System.Windows.Forms.LinkLabel();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.labelLibraryState = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // listBoxLibraries
        // 
        this.listBoxLibraries.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
        this.listBoxLibraries.FormattingEnabled = true;
        this.listBoxLibraries.Location = new System.Drawing.Point(12, 81);
        this.listBoxLibraries.Name = "listBoxLibraries";
        this.listBoxLibraries.Size = new System.Drawing.Size(504, 173);
        this.listBoxLibraries.TabIndex = 0;
        this.listBoxLibraries.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBoxLibraries_MouseDoubleClick);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(12, 13);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(295, 39);
        this.label1.TabIndex = 1;
        this.label1.Text = "Please select correct user library which you would like to use:\r\n\r\nFiles/folders will be extracted into path:\r\n";
        // 
        // buttonOk
        // 
        this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonOk.Location = new System.Drawing.Point(346, 270);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(82, 26);
        this.buttonOk.TabIndex = 2;
        this.buttonOk.Text = "&Ok";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // linkExtractionPath
        // 
        this.linkExtractionPath.AutoSize = true;
        this.linkExtractionPath.Location = new System.Drawing.Point(15, 56);
        this.linkExtractionPath.Name = "linkExtractionPath";
        this.linkExtractionPath.Size = new System.Drawing.Size(35, 13);
        this.linkExtractionPath.TabIndex = 4;
        this.linkExtractionPath.TabStop = true;
        this.linkExtractionPath.Text = "[Path]";
        this.linkExtractionPath.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkExtractionPath_LinkClicked);
        // 
        // buttonCancel
        // 
        this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(434, 270);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(82, 26);
        this.buttonCancel.TabIndex = 5;
        this.buttonCancel.Text = "Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // labelLibraryState
        // 
        this.labelLibraryState.AutoSize = true;
        this.labelLibraryState.Location = new System.Drawing.Point(12, 270);
        this.labelLibraryState.Name = "labelLibraryState";
        this.labelLibraryState.Size = new System.Drawing.Size(0, 13);
        this.labelLibraryState.TabIndex = 6;
        // 
        // UserLibrarySelectionForm
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(532, 308);
        this.Controls.Add(this.labelLibraryState);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.linkExtractionPath);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.listBoxLibraries);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "UserLibrarySelectionForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "User library selection";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserLibrarySelectionForm_FormClosing);
        this.Load += new System.EventHandler(this.UserLibrarySelectionForm_Load);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ListBox listBoxLibraries;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.LinkLabel linkExtractionPath;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label labelLibraryState;
}
