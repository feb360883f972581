namespace EvdaVo.GlassHelper;

partial class GlassEditorForm
{
    private System.ComponentModel.IContainer components = null;

    private TableLayoutPanel contentLayout = null!;
    private Label titleLabel = null!;
    private TextBox valueBox = null!;
    private TableLayoutPanel shortcutPanel = null!;
    private Button minimumButton = null!;
    private Button decreaseButton = null!;
    private Button zeroButton = null!;
    private Button increaseButton = null!;
    private Button maximumButton = null!;
    private System.Windows.Forms.Timer repeatTimer = null!;
    private Label hintLabel = null!;
    private Label statusLabel = null!;
    private FlowLayoutPanel actionPanel = null!;
    private Button applyButton = null!;
    private Button cancelButton = null!;

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        contentLayout = new TableLayoutPanel();
        titleLabel = new Label();
        valueBox = new TextBox();
        shortcutPanel = new TableLayoutPanel();
        minimumButton = new Button();
        decreaseButton = new Button();
        zeroButton = new Button();
        increaseButton = new Button();
        maximumButton = new Button();
        repeatTimer = new System.Windows.Forms.Timer(components);
        hintLabel = new Label();
        statusLabel = new Label();
        actionPanel = new FlowLayoutPanel();
        applyButton = new Button();
        cancelButton = new Button();
        contentLayout.SuspendLayout();
        shortcutPanel.SuspendLayout();
        actionPanel.SuspendLayout();
        SuspendLayout();

        contentLayout.AutoSize = true;
        contentLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        contentLayout.ColumnCount = 1;
        contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        contentLayout.Dock = DockStyle.Fill;
        contentLayout.Margin = new Padding(0);
        contentLayout.MinimumSize = new Size(400, 0);
        contentLayout.MaximumSize = new Size(400, 0);
        contentLayout.Name = "contentLayout";
        contentLayout.Padding = new Padding(16, 14, 16, 14);
        contentLayout.RowCount = 6;
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.TabIndex = 0;
        contentLayout.Controls.Add(titleLabel, 0, 0);
        contentLayout.Controls.Add(valueBox, 0, 1);
        contentLayout.Controls.Add(shortcutPanel, 0, 2);
        contentLayout.Controls.Add(hintLabel, 0, 3);
        contentLayout.Controls.Add(statusLabel, 0, 4);
        contentLayout.Controls.Add(actionPanel, 0, 5);

        titleLabel.AutoSize = true;
        titleLabel.Dock = DockStyle.Fill;
        titleLabel.Margin = new Padding(0, 0, 0, 6);
        titleLabel.Text = "Alcohol units";
        titleLabel.Name = "titleLabel";

        valueBox.BackColor = Color.FromArgb(25, 29, 41);
        valueBox.ForeColor = Color.White;
        valueBox.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
        valueBox.Dock = DockStyle.Fill;
        valueBox.Margin = new Padding(0, 0, 0, 8);
        valueBox.Size = new Size(368, 40);
        valueBox.MaxLength = 4;
        valueBox.Name = "valueBox";
        valueBox.TabIndex = 0;
        valueBox.ImeMode = ImeMode.Disable;
        valueBox.KeyPress += ValueBox_KeyPress;
        valueBox.TextChanged += ValueBox_TextChanged;

        shortcutPanel.AutoSize = true;
        shortcutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        shortcutPanel.ColumnCount = 5;
        shortcutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        shortcutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        shortcutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        shortcutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        shortcutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
        shortcutPanel.Dock = DockStyle.Fill;
        shortcutPanel.Margin = new Padding(0, 0, 0, 8);
        shortcutPanel.Name = "shortcutPanel";
        shortcutPanel.RowCount = 1;
        shortcutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        shortcutPanel.TabIndex = 1;
        shortcutPanel.Controls.Add(minimumButton, 0, 0);
        shortcutPanel.Controls.Add(decreaseButton, 1, 0);
        shortcutPanel.Controls.Add(zeroButton, 2, 0);
        shortcutPanel.Controls.Add(increaseButton, 3, 0);
        shortcutPanel.Controls.Add(maximumButton, 4, 0);

        minimumButton.BackColor = Color.FromArgb(40, 46, 63);
        minimumButton.FlatStyle = FlatStyle.Flat;
        minimumButton.AutoSize = true;
        minimumButton.Dock = DockStyle.Fill;
        minimumButton.Margin = new Padding(0, 0, 4, 0);
        minimumButton.MinimumSize = new Size(0, 38);
        minimumButton.Text = "-99";
        minimumButton.AccessibleName = "Apply alcohol -99 immediately";
        minimumButton.Name = "minimumButton";
        minimumButton.TabIndex = 0;
        minimumButton.Click += Minimum_Click;

        decreaseButton.BackColor = Color.FromArgb(40, 46, 63);
        decreaseButton.FlatStyle = FlatStyle.Flat;
        decreaseButton.AutoSize = true;
        decreaseButton.Dock = DockStyle.Fill;
        decreaseButton.Margin = new Padding(4, 0, 4, 0);
        decreaseButton.MinimumSize = new Size(0, 38);
        decreaseButton.Text = "-";
        decreaseButton.AccessibleName = "Decrease alcohol by 1";
        decreaseButton.Name = "decreaseButton";
        decreaseButton.TabIndex = 1;
        decreaseButton.Click += Decrease_Click;
        decreaseButton.MouseDown += Adjust_MouseDown;
        decreaseButton.MouseUp += Adjust_MouseUp;
        decreaseButton.MouseLeave += Adjust_MouseLeave;
        decreaseButton.MouseCaptureChanged += Adjust_MouseCaptureChanged;

        zeroButton.BackColor = Color.FromArgb(40, 46, 63);
        zeroButton.FlatStyle = FlatStyle.Flat;
        zeroButton.AutoSize = true;
        zeroButton.Dock = DockStyle.Fill;
        zeroButton.Margin = new Padding(4, 0, 4, 0);
        zeroButton.MinimumSize = new Size(0, 38);
        zeroButton.Text = "0";
        zeroButton.AccessibleName = "Set alcohol to zero";
        zeroButton.Name = "zeroButton";
        zeroButton.TabIndex = 2;
        zeroButton.Click += Zero_Click;

        increaseButton.BackColor = Color.FromArgb(40, 46, 63);
        increaseButton.FlatStyle = FlatStyle.Flat;
        increaseButton.AutoSize = true;
        increaseButton.Dock = DockStyle.Fill;
        increaseButton.Margin = new Padding(4, 0, 4, 0);
        increaseButton.MinimumSize = new Size(0, 38);
        increaseButton.Text = "+";
        increaseButton.AccessibleName = "Increase alcohol by 1";
        increaseButton.Name = "increaseButton";
        increaseButton.TabIndex = 3;
        increaseButton.Click += Increase_Click;
        increaseButton.MouseDown += Adjust_MouseDown;
        increaseButton.MouseUp += Adjust_MouseUp;
        increaseButton.MouseLeave += Adjust_MouseLeave;
        increaseButton.MouseCaptureChanged += Adjust_MouseCaptureChanged;

        maximumButton.BackColor = Color.FromArgb(40, 46, 63);
        maximumButton.FlatStyle = FlatStyle.Flat;
        maximumButton.AutoSize = true;
        maximumButton.Dock = DockStyle.Fill;
        maximumButton.Margin = new Padding(4, 0, 0, 0);
        maximumButton.MinimumSize = new Size(0, 38);
        maximumButton.Text = "99";
        maximumButton.AccessibleName = "Apply alcohol 99 immediately";
        maximumButton.Name = "maximumButton";
        maximumButton.TabIndex = 4;
        maximumButton.Click += Maximum_Click;

        repeatTimer.Interval = 400;
        repeatTimer.Tick += RepeatTimer_Tick;

        hintLabel.ForeColor = Color.FromArgb(184, 194, 214);
        hintLabel.AutoSize = true;
        hintLabel.Dock = DockStyle.Fill;
        hintLabel.Margin = new Padding(0, 0, 0, 8);
        hintLabel.MaximumSize = new Size(368, 0);
        hintLabel.Text = "Range: -99 to 99. Click -99/99 to apply now.";
        hintLabel.Name = "hintLabel";

        statusLabel.ForeColor = Color.FromArgb(247, 121, 177);
        statusLabel.AutoSize = true;
        statusLabel.Dock = DockStyle.Fill;
        statusLabel.Margin = new Padding(0, 0, 0, 12);
        statusLabel.MaximumSize = new Size(368, 0);
        statusLabel.Text = InputHint;
        statusLabel.Name = "statusLabel";

        actionPanel.AutoSize = true;
        actionPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        actionPanel.Dock = DockStyle.Fill;
        actionPanel.FlowDirection = FlowDirection.RightToLeft;
        actionPanel.Margin = new Padding(0);
        actionPanel.Name = "actionPanel";
        actionPanel.TabIndex = 2;
        actionPanel.WrapContents = false;
        actionPanel.Controls.Add(cancelButton);
        actionPanel.Controls.Add(applyButton);

        applyButton.BackColor = Color.FromArgb(247, 121, 177);
        applyButton.ForeColor = Color.FromArgb(18, 21, 31);
        applyButton.FlatStyle = FlatStyle.Flat;
        applyButton.AutoSize = true;
        applyButton.Margin = new Padding(0, 0, 8, 0);
        applyButton.MinimumSize = new Size(112, 38);
        applyButton.Text = "Apply";
        applyButton.Name = "applyButton";
        applyButton.TabIndex = 0;
        applyButton.Click += Apply_Click;

        cancelButton.BackColor = Color.FromArgb(40, 46, 63);
        cancelButton.FlatStyle = FlatStyle.Flat;
        cancelButton.AutoSize = true;
        cancelButton.Margin = new Padding(0);
        cancelButton.MinimumSize = new Size(112, 38);
        cancelButton.Text = "Cancel";
        cancelButton.Name = "cancelButton";
        cancelButton.TabIndex = 1;
        cancelButton.Click += Cancel_Click;

        AcceptButton = applyButton;
        CancelButton = cancelButton;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = Color.FromArgb(18, 21, 31);
        ForeColor = Color.White;
        ClientSize = new Size(400, 240);
        Controls.Add(contentLayout);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        TopMost = true;
        Name = "GlassEditorForm";
        Text = "Edit glass strength";
        contentLayout.ResumeLayout(false);
        contentLayout.PerformLayout();
        shortcutPanel.ResumeLayout(false);
        shortcutPanel.PerformLayout();
        actionPanel.ResumeLayout(false);
        actionPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
