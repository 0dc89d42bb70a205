/*
 * Shows the application name, a given version string and a given release date in a fixed-size
 * dialog with no maximize or minimize box, and disposes itself when OK is pressed.
 */
using System.Windows.Forms;

namespace jp.ac.vallano.pepm.engine.ui
{
	/// <summary>
	/// バージョン情報を表示するフォームです。
	/// </summary>
	public class VersionInfoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label _applicationNameLabel;
		private System.Windows.Forms.Label _versionLabel;
		private System.Windows.Forms.Label _releaseDateLabel;
		private System.Windows.Forms.Button _okButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 新しいインスタンスの初期化を行います。
		/// </summary>
		/// <param name="version">バージョン</param>
		/// <param name="releaseDate">リリース日</param>
		public VersionInfoForm(string version, string releaseDate)
		{
			InitializeComponent();

			// The constructor fills these two labels after InitializeComponent has created them;
			// the application name label is set at creation from PEPMMain.APPLICATION_NAME.
			_versionLabel.Text = "Version " + version;
			_releaseDateLabel.Text = "Release Date: " + releaseDate;
		}

		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this._applicationNameLabel = new System.Windows.Forms.Label();
			this._versionLabel = new System.Windows.Forms.Label();
			this._releaseDateLabel = new System.Windows.Forms.Label();
			this._okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _applicationNameLabel
			// 
			this._applicationNameLabel.Location = new System.Drawing.Point(16, 16);
			this._applicationNameLabel.Name = "_applicationNameLabel";
			this._applicationNameLabel.Size = new System.Drawing.Size(256, 24);
			this._applicationNameLabel.TabIndex = 0;
			this._applicationNameLabel.Text = PEPMMain.APPLICATION_NAME;
			// 
			// _versionLabel
			// 
			this._versionLabel.Location = new System.Drawing.Point(16, 48);
			this._versionLabel.Name = "_versionLabel";
			this._versionLabel.Size = new System.Drawing.Size(256, 24);
			this._versionLabel.TabIndex = 1;
			// 
			// _releaseDateLabel
			// 
			this._releaseDateLabel.Location = new System.Drawing.Point(16, 80);
			this._releaseDateLabel.Name = "_releaseDateLabel";
			this._releaseDateLabel.Size = new System.Drawing.Size(256, 24);
			this._releaseDateLabel.TabIndex = 2;
			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point(192, 120);
			this._okButton.Name = "_okButton";
			this._okButton.TabIndex = 3;
			this._okButton.Text = "OK";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// VersionInfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(288, 160);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._releaseDateLabel);
			this.Controls.Add(this._versionLabel);
			this.Controls.Add(this._applicationNameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionInfoForm";
			this.Text = "About " + PEPMMain.APPLICATION_NAME;
			this.ResumeLayout(false);
		}
		#endregion

		//OKボタンがクリックされた時の処理
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			// OK disposes the form rather than hiding it, so each About request needs a new
			// instance.
			this.Dispose();
		}
	}
}
