/*
 * Tests for target folders: editing them in the folders window, deleting them with their metrics,
 * storing TargetFile rows directly through TargetFileDBDAO, recovering after a failed tree
 * operation, and adding files that appear in existing folders. Most tests change the
 * SuperRootManager singleton and then call InitSuperRoot to reload the tree, so the checks read
 * what was stored rather than what is held in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.engine;
using jp.ac.vallano.pepm.engine.ui;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.manager;
using Xunit;

namespace jp.ac.vallano.pepm.tests
{
	public class TargetFolderTests
	{
		[Fact]
		public void FoldersAddedSwitchedOffAndRemovedInTheWindowAreSavedForTheNextStart()
		{
			Place.Enter();
			string kept = Place.Folder("kept", "a.c", "sub/b.java");
			string removed = Place.Folder("removed", "c.h");
			SuperRootManager.Instance.AddSubTree(kept, true, DateTime.Now);
			SuperRootManager.Instance.AddSubTree(removed, true, DateTime.Now);

			TargetFoldersForm form = new TargetFoldersForm();
			form.Show();
			CheckedListBox list = (CheckedListBox)Place.Get(form, "_foldersCheckedListBox");
			Assert.Equal(new[] { kept, removed }, list.Items.Cast<TargetFile>().Select(t => t.AbsolutePath).ToArray());
			Assert.Equal(2, list.CheckedItems.Count);

			// Unchecking "kept" switches it off rather than removing it, and removing "removed"
			// takes it out of both the list and storage.
			list.SetItemChecked(0, false);
			list.SelectedIndex = 1;
			((Button)Place.Get(form, "_removeButton")).PerformClick();
			Assert.Equal(new[] { kept }, list.Items.Cast<TargetFile>().Select(t => t.AbsolutePath).ToArray());
			form.Dispose();

			// Reloading shows that the window's changes were stored: only "kept" is left, and it
			// is switched off.
			SuperRootManager.Instance.InitSuperRoot();
			TargetFile folder = (TargetFile)SuperRootManager.Instance.GetSuperRoot().Children.Cast<TargetFile>().Single();
			Assert.Equal(kept, folder.AbsolutePath);
			Assert.False(folder.IsValid);
			TargetFile java = folder.GetAllChildrenAsList().Cast<TargetFile>().Single(t => t.Extension == ".java");
			Assert.Equal(Path.Combine(kept, "sub", "b.java"), java.AbsolutePath);
			// A file two levels down is switched off as well, so switching a folder off reaches
			// all of its descendants.
			Assert.False(java.IsValid);
		}

		[Fact]
		public void RemovingAFolderDeletesTheMetricsOfItsFiles()
		{
			Place.Enter();
			string dir = Place.Folder("gone", "a.c");
			string file = Path.Combine(dir, "a.c");
			SuperRootManager.Instance.AddSubTree(dir, true, DateTime.Now);
			DataManager dataManager = new DataManager();
			// A size record is stored first, so that the empty result below shows the delete
			// removed it.
			Place.Measure(dataManager, file, DateTime.Now, "7", MetricsDataType.TYPE_INTEGER_FILE_SIZE);

			SuperRootManager.Instance.DeleteSubTree(dir);

			Assert.Empty(dataManager.Get(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), file, MetricsDataType.TYPE_INTEGER_FILE_SIZE));
			FbConnection conn = DBManager.GetFbConnection();
			// The folder's TARGET_FILE rows are gone too, not just its metrics.
			Assert.Empty(new TargetFileDBDAO().FindTargetFiles(dir, conn));
			DBManager.CloseDBConnection(conn);
		}

		[Fact]
		public void ARowWithoutAParentIsInsertedAndUpdated()
		{
			Place.Enter();
			TargetFile root = new TargetFile();
			root.AbsolutePath = "/root";
			root.IsDirectory = true;
			root.IsValid = true;
			root.AddedDate = DateTime.Now;
			FbConnection conn = DBManager.GetFbConnection();
			new TargetFileDBDAO().InsertTargetFile(root, conn);
			root.IsValid = false;
			new TargetFileDBDAO().UpdateTargetFile(root, root.AbsolutePath, conn);

			// IS_VALID is stored as the character "F" when false, and the update found the row by
			// its path even though it has no parent.
			Assert.Equal("F", new FbCommand("SELECT IS_VALID FROM TARGET_FILE WHERE ABSOLUTE_PATH = '/root'", conn).ExecuteScalar());
			DBManager.CloseDBConnection(conn);
		}

		[Fact]
		public void ATreeOperationThatFailsDoesNotBlockTheNextOne()
		{
			Place.EnterEmpty();
			// The update fails with a Firebird error after EnterEmpty.
			Assert.ThrowsAny<FbException>(() => SuperRootManager.Instance.UpdateTargetFolders(DateTime.Now));

			// Enter is run on another thread with a 20-second limit, so if the failed operation
			// had left the tree blocked, Wait would return false and the test would fail instead
			// of hanging.
			Assert.True(Task.Run(() => Place.Enter()).Wait(20000));
		}

		[Fact]
		public void UpdateTreeAddsFilesThatAppearedInFoldersWrittenSinceThePreviousScan()
		{
			Place.Enter();
			string dir = Place.Folder("grow", "a.c");
			SuperRootManager.Instance.AddSubTree(dir, true, DateTime.Now);
			// The files and folder created below are written after this time, so the first update
			// treats the folder as changed since the previous scan.
			DateTime previousScan = DateTime.Now.AddSeconds(-1);
			File.WriteAllText(Path.Combine(dir, "new.c"), "int n;");
			Directory.CreateDirectory(Path.Combine(dir, "newsub"));
			File.WriteAllText(Path.Combine(dir, "newsub", "n.h"), "#define N");

			SuperRootManager.Instance.UpdateTargetFolders(previousScan);
			File.WriteAllText(Path.Combine(dir, "late.c"), "int l;");
			// late.c was written before this future time, so the folder counts as unchanged and
			// late.c is not added; the expected list leaves it out.
			SuperRootManager.Instance.UpdateTargetFolders(DateTime.Now.AddMinutes(1));

			SuperRootManager.Instance.InitSuperRoot();
			string[] paths = SuperRootManager.Instance.GetSuperRoot().GetAllChildrenAsList().Cast<TargetFile>()
				.Select(t => t.AbsolutePath).OrderBy(p => p).ToArray();
			// Both lists are sorted because the tree's order is not part of what is being checked.
			Assert.Equal(new[] { dir, Path.Combine(dir, "a.c"), Path.Combine(dir, "new.c"), Path.Combine(dir, "newsub"), Path.Combine(dir, "newsub", "n.h") }
				.OrderBy(p => p).ToArray(), paths);
		}
	}
}
