/*
 * Static helpers that build, refresh, flatten, copy and store trees of TargetFile nodes. BuildTree
 * reads the file system and BuildTreeFromDB rebuilds a tree from stored rows. UpdateTree adds
 * paths that appeared after a given time and inserts each one through AddTargetFileToDB. The DB
 * methods use an open FbConnection from the caller and walk the subtree parent-first.
 */
using System;
using System.IO;
using System.Collections;
using jp.ac.vallano.pepm.entity.db;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity
{

	/* 	Some utility methods for TargetFile objects. There four set 
	of methods: Conversion of FileSystemInfo to TargetFile, Updating 
	the tree, convert tree-like structure to list, adding and removing 
	TargetFile objects in DB. These methods are static and called by 
	their full path (not by their instance). */

	public class TargetFileUtil
	{		
		public TargetFileUtil()
		{
		}

		// converting FileSystemInfo to TargetFile
		public static TargetFile BuildTree(string path, TargetFile parent, bool valid, DateTime addedDate)
		{
			TargetFile targetFile = new TargetFile();

			targetFile.AbsolutePath = path;
			targetFile.Parent = parent;
			targetFile.IsDirectory = Directory.Exists(path);
			// Only files get an extension, which keeps its leading dot, e.g. "a.cs" gives ".cs".
			// Directories keep null, which the extension filters below depend on.
			if(!targetFile.IsDirectory)
				targetFile.Extension = (new FileInfo(path)).Extension;
			targetFile.IsValid = valid;
			targetFile.AddedDate = addedDate;

			// parent must be non-null; the node is attached before its own entries are scanned.
			parent.Children.Add(targetFile);

			if(targetFile.IsDirectory)
			{												
				string[] files = Directory.GetFiles(path);
				foreach(string file in files)
				{
					BuildTree(file, targetFile, valid, addedDate);
				}				
				
				string[] dirs = Directory.GetDirectories( path );
				foreach(string dir in dirs)
				{
					BuildTree(dir, targetFile, valid, addedDate);
				}
			}
				
			return targetFile;		
		}

		// adding newly found files to tree
		public static TargetFile UpdateTree(TargetFile parent, DateTime previousTime, FbConnection conn)
		{
			// A directory's LastWriteTime changes when entries directly inside it are added or
			// removed, so only such directories are relisted. Deeper changes are reached by the
			// recursion at the end.
			if(parent.IsDirectory 
				&& (new DirectoryInfo(parent.AbsolutePath)).Exists 
				&& (new DirectoryInfo(parent.AbsolutePath)).LastWriteTime > previousTime)
			{
				ArrayList previous = new ArrayList();
				int i;
				for(i=0; i<parent.Children.Count; i++)
				{
					TargetFile tf = (TargetFile)parent.Children[i];			
					previous.Add(tf.AbsolutePath);
				}

				string[] files = Directory.GetFiles(parent.AbsolutePath);			
				for(i = 0; i<files.Length; i++)
				{
					if(!previous.Contains(files[i]))
					{
						TargetFile addedTargetFile = new TargetFile();						
						addedTargetFile.AbsolutePath = files[i];
						addedTargetFile.Parent = parent;
						addedTargetFile.Extension = (new FileInfo(files[i])).Extension;
						addedTargetFile.IsDirectory = false;
						addedTargetFile.IsValid = parent.IsValid;
						// New nodes inherit the parent's validity and are stamped with the current
						// time, not previousTime.
						addedTargetFile.AddedDate = DateTime.Now;

						parent.Children.Add(addedTargetFile);
						AddTargetFileToDB(addedTargetFile, conn);
					}
				}	
			
				string[] dirs = Directory.GetDirectories( parent.AbsolutePath );
				for(i = 0; i<dirs.Length; i++)
				{
					if(!previous.Contains(dirs[i]))
					{
						TargetFile addedTargetFile = new TargetFile();
						addedTargetFile.AbsolutePath = dirs[i];
						addedTargetFile.Parent = parent;
						addedTargetFile.IsDirectory = true;
						addedTargetFile.IsValid = parent.IsValid;
						addedTargetFile.AddedDate = DateTime.Now;

						parent.Children.Add(addedTargetFile);
						AddTargetFileToDB(addedTargetFile, conn);
						
						// Fills the new directory. The loop below visits it again, but by then
						// every entry in it is already known.
						UpdateTree(addedTargetFile, previousTime, conn);
					}
				}						
			}

			
			// Runs after the additions above, so the parent's child list is not changed while it
			// is being enumerated. File children pass through harmlessly because they fail the
			// IsDirectory test.
			IEnumerator ienum = parent.Children.GetEnumerator();
			if(ienum != null)
			{
				while(ienum.MoveNext())
				{
					UpdateTree((TargetFile)ienum.Current, previousTime, conn);
				}
			}
			

			return parent;
		}

		// TargetFile to ArrayList
		public static ArrayList GetChildrenAsList(TargetFile targetFile)
		{
			// An empty extension means no filter: every descendant, files and directories alike,
			// is returned, but not targetFile itself.
			return GetChildrenAsList(targetFile, "");
		}		
		
		// TargetFilt to ArrayList with child filtering
		public static ArrayList GetChildrenAsList(TargetFile targetFile, string ext)
		{
			ArrayList filesList = new ArrayList();			
			BuildChildrenList(filesList, targetFile, ext);

			return filesList;
		}

		// TargetFilt to ArrayList with child filtering
		public static ArrayList GetChildrenAsList(TargetFile targetFile, ArrayList exts)
		{
			ArrayList filesList = new ArrayList();			
			BuildChildrenList(filesList, targetFile, exts);

			return filesList;
		}

		private static void BuildChildrenList(ArrayList list, TargetFile targetFile, string ext)
		{
			if(targetFile.IsDirectory)
				if(targetFile.Children != null)
					for(int i=0; i<targetFile.Children.Count; i++)
					{						
						TargetFile tf = (TargetFile)targetFile.Children[i];
						// Matching is exact and case-sensitive: ".cs" matches "a.cs" but not
						// "b.CS". Directories are searched even when they are not added.
						if(ext == null || ext.Length == 0)
							list.Add(tf);
						else if( tf.Extension != null && tf.Extension.Equals(ext))
							list.Add(tf);

						BuildChildrenList(list, tf, ext);
					}
		}		

		private static void BuildChildrenList(ArrayList list, TargetFile targetFile, ArrayList exts)
		{			
			if(targetFile.IsDirectory)
				if(targetFile.Children != null)
					for(int i=0; i<targetFile.Children.Count; i++)
					{						
						TargetFile tf = (TargetFile)targetFile.Children[i];
						// Directories, whose extension is null, are never added here, but their
						// contents are still searched.
						if( tf.Extension != null && exts.Contains(tf.Extension))
							list.Add(tf);

						BuildChildrenList(list, tf, exts);
					}
		}		
		
		// db operations 
		public static void AddTargetFileToDB(TargetFile targetFile, FbConnection conn)
		{
			TargetFileDBDAO targetFileDBDAO = new TargetFileDBDAO();
			targetFileDBDAO.InsertTargetFile(targetFile, conn);		

			// Recursion stores a whole freshly built subtree in one call; UpdateTree calls this on
			// nodes that do not have children yet.
			if(targetFile.Children != null)
			{
				for(int i=0; i<targetFile.Children.Count; i++)
				{
					AddTargetFileToDB((TargetFile)(targetFile.Children[i]), conn);
				}			
			}
		}

		public static void BuildTreeFromDB(TargetFile parent, FbConnection conn)
		{			
			TargetFileDBDAO targetFileDBDAO = new TargetFileDBDAO();
			// The rows returned for parent.AbsolutePath become its children, and each directory
			// among them is expanded in turn.
			ICollection childrenTargetFiles = targetFileDBDAO.FindTargetFiles(parent.AbsolutePath, conn);

			IEnumerator ienum = childrenTargetFiles.GetEnumerator();
			if(ienum != null)
			{
				while(ienum.MoveNext())
				{
					TargetFile cTF = (TargetFile)ienum.Current;					
					cTF.Parent = parent;
					parent.Children.Add(cTF);

					if(cTF.IsDirectory)
					{
						BuildTreeFromDB(cTF, conn);
					}
				}
			}
		}		

		public static void DeleteTargetFileFromDB(TargetFile targetFile, FbConnection conn)
		{			
			MetricsDataDBDAO metricsDAO = new MetricsDataDBDAO();
			// Metrics rows for this path are removed before the file row itself.
			metricsDAO.DeleteMetricsData(targetFile.AbsolutePath, conn);

			TargetFileDBDAO targetFileDBDAO = new TargetFileDBDAO();
			targetFileDBDAO.DeleteTargetFile(targetFile.AbsolutePath, conn);	

			IEnumerator ienum = targetFile.Children.GetEnumerator();
			if(ienum != null)
			{
				while(ienum.MoveNext())
				{
					DeleteTargetFileFromDB((TargetFile)(ienum.Current), conn);
				}
			}	
		}

		public static void UpdateTargetFileValidParam(TargetFile targetFile, bool valid, FbConnection conn)
		{			
			// The flag changes both in memory and in the DB, for the node and every descendant.
			targetFile.IsValid = valid;

			TargetFileDBDAO tfDBDAO = new TargetFileDBDAO();
			tfDBDAO.UpdateTargetFile(targetFile, targetFile.AbsolutePath, conn);				
			
			IEnumerator ienum = targetFile.Children.GetEnumerator();
			if(ienum != null)
			{
				while(ienum.MoveNext())
				{
					UpdateTargetFileValidParam((TargetFile)(ienum.Current), valid, conn);
				}
			}
		}		

		/// <summary>
		/// cloneParent may be null for the root. The returned root is not added to cloneParent's
		/// children; only the nested copies are attached, inside the loop.
		/// </summary>
		public static TargetFile CloneTree(TargetFile cloneParent, TargetFile targetFile)
		{
			TargetFile clone = (TargetFile)targetFile.Clone();
			clone.Parent = cloneParent;

			if(targetFile.Children != null)
				for(int i=0; i<targetFile.Children.Count; i++)	
					clone.Children.Add(CloneTree(clone, (TargetFile)targetFile.Children[i]));

			return clone;
		}
	}
}
