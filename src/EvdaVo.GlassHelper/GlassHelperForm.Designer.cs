namespace EvdaVo.GlassHelper;

partial class GlassHelperForm
{
    private System.ComponentModel.IContainer components = null;

    private TableLayoutPanel contentLayout = null!;
    private Button startButton = null!;
    private Label statusLabel = null!;
    private System.Windows.Forms.Timer sessionTimer = null!;

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        contentLayout = new TableLayoutPanel();
        startButton = new Button();
        statusLabel = new Label();
        sessionTimer = new System.Windows.Forms.Timer(components);
        contentLayout.SuspendLayout();
        SuspendLayout();

        contentLayout.ColumnCount = 1;
        contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        contentLayout.Dock = DockStyle.Fill;
        contentLayout.Margin = new Padding(0);
        contentLayout.Name = "contentLayout";
        contentLayout.Padding = new Padding(16, 14, 16, 14);
        contentLayout.RowCount = 2;
        contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        contentLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        contentLayout.TabIndex = 0;
        contentLayout.Controls.Add(startButton, 0, 0);
        contentLayout.Controls.Add(statusLabel, 0, 1);

        startButton.BackColor = Color.FromArgb(247, 121, 177);
        startButton.ForeColor = Color.FromArgb(18, 21, 31);
        startButton.FlatStyle = FlatStyle.Flat;
        startButton.AutoSize = true;
        startButton.Margin = new Padding(0, 0, 0, 12);
        startButton.MinimumSize = new Size(112, 38);
        startButton.Text = "Start";
        startButton.Name = "startButton";
        startButton.TabIndex = 0;
        startButton.Click += Start_Click;

        statusLabel.ForeColor = Color.FromArgb(184, 194, 214);
        statusLabel.Dock = DockStyle.Fill;
        statusLabel.Margin = new Padding(0);
        statusLabel.Text = "Click Start to prepare the game.";
        statusLabel.Name = "statusLabel";

        sessionTimer.Interval = 250;
        sessionTimer.Tick += SessionTimer_Tick;

        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.FromArgb(18, 21, 31);
        ForeColor = Color.White;
        ClientSize = new Size(540, 300);
        Controls.Add(contentLayout);
        StartPosition = FormStartPosition.Manual;
        Location = new Point(16, 16);
        Name = "GlassHelperForm";
        Text = "Glass Helper";
        contentLayout.ResumeLayout(false);
        contentLayout.PerformLayout();
        ResumeLayout(false);
    }
}
