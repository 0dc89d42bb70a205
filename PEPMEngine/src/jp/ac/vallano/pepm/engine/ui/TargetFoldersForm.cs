/*
 * Lets a user manage the folders directly under the super root. The list shows each child of the
 * super root, checked according to its IsValid flag. Add and Remove change the subtree through
 * SuperRootManager and then rebuild the list from it, so the form keeps no copy of its own.
 * Changing a check mark writes the new flag to the database through a connection opened for that
 * one change.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.engine.ui
{
	/// <summary>
	/// ターゲットフォルダを設定するフォームです。
	/// </summary>
	public class TargetFoldersForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckedListBox _foldersCheckedListBox;
		private System.Windows.Forms.Button _addButton;
		private System.Windows.Forms.Button _removeButton;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.FolderBrowserDialog _folderBrowserDialog;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 新しいインスタンスの初期化を行います。
		/// </summary>
		public TargetFoldersForm()
		{
			InitializeComponent();

			UpdateFolderList();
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
			this._foldersCheckedListBox = new System.Windows.Forms.CheckedListBox();
			this._addButton = new System.Windows.Forms.Button();
			this._removeButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this._folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// _foldersCheckedListBox
			// 
			this._foldersCheckedListBox.Location = new System.Drawing.Point(8, 8);
			this._foldersCheckedListBox.Name = "_foldersCheckedListBox";
			this._foldersCheckedListBox.Size = new System.Drawing.Size(376, 244);
			this._foldersCheckedListBox.TabIndex = 0;
			this._foldersCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._foldersCheckedListBox_ItemCheck);
			// 
			// _addButton
			// 
			this._addButton.Location = new System.Drawing.Point(392, 8);
			this._addButton.Name = "_addButton";
			this._addButton.TabIndex = 1;
			this._addButton.Text = "Add ...";
			this._addButton.Click += new System.EventHandler(this._addButton_Click);
			// 
			// _removeButton
			// 
			this._removeButton.Location = new System.Drawing.Point(392, 40);
			this._removeButton.Name = "_removeButton";
			this._removeButton.TabIndex = 2;
			this._removeButton.Text = "Remove";
			this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
			// 
			// _closeButton
			// 
			this._closeButton.Location = new System.Drawing.Point(392, 232);
			this._closeButton.Name = "_closeButton";
			this._closeButton.TabIndex = 3;
			this._closeButton.Text = "Close";
			this._closeButton.Click += new System.EventHandler(this._closeButton_Click);
			// 
			// TargetFoldersForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(480, 264);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._removeButton);
			this.Controls.Add(this._addButton);
			this.Controls.Add(this._foldersCheckedListBox);
			this.Name = "TargetFoldersForm";
			this.Text = "Target Folders";
			this.ResumeLayout(false);
		}
		#endregion

		//スーパールート直下のフォルダを一覧表示する。
		private void UpdateFolderList()
		{
			// Clearing first keeps each rebuild from adding a second entry for a folder that is
			// already listed.
			_foldersCheckedListBox.Items.Clear();
			ArrayList folders = SuperRootManager.Instance.GetSuperRoot().Children;
			for( int i = 0; i < folders.Count; i++ ){
				TargetFile tf = (TargetFile)folders[i];
				// The item stored is the TargetFile itself, so the Remove and ItemCheck handlers
				// can cast an item straight back to TargetFile.
				_foldersCheckedListBox.Items.Add(tf, tf.IsValid);
			}
			_foldersCheckedListBox.Invalidate();	//Monoは追加した項目のチェックを再描画しない
		}

		//Addボタンがクリックされた時の処理
		private void _addButton_Click(object sender, System.EventArgs e)
		{
			if( _folderBrowserDialog.ShowDialog(this) == DialogResult.OK ){
				// The chosen folder is added as valid and stamped with the current time; a
				// cancelled dialog changes nothing.
				SuperRootManager.Instance.AddSubTree(_folderBrowserDialog.SelectedPath, true, DateTime.Now);
				UpdateFolderList();
			}
		}

		//Removeボタンがクリックされた時の処理
		private void _removeButton_Click(object sender, System.EventArgs e)
		{
			// SelectedItem is null when no row is selected, and then nothing is deleted.
			TargetFile tf = (TargetFile)_foldersCheckedListBox.SelectedItem;
			if( tf != null ){
				SuperRootManager.Instance.DeleteSubTree(tf.AbsolutePath);
				UpdateFolderList();
			}
		}

		//チェックが変更された時の処理
		private void _foldersCheckedListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			TargetFile tf = (TargetFile)_foldersCheckedListBox.Items[e.Index];
			// ItemCheck is raised before the box changes its state, so NewValue is the state being
			// set and not the one shown now.
			bool valid = (e.NewValue == CheckState.Checked);
			// The database is written only when the new state differs from the stored flag, so a
			// check that already matches IsValid costs no connection.
			if( tf.IsValid != valid ){
				// Each change opens its own connection and closes it right after the update.
				FbConnection conn = DBManager.GetFbConnection();
				TargetFileUtil.UpdateTargetFileValidParam(tf, valid, conn);
				DBManager.CloseDBConnection(conn);
			}
		}

		//Closeボタンがクリックされた時の処理
		private void _closeButton_Click(object sender, System.EventArgs e)
		{
			// Closing disposes the form, so it cannot be shown again and a new instance must be
			// made.
			this.Dispose();
		}
	}
}
