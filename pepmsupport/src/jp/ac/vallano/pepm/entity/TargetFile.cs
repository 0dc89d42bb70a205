/*
 * Node of an in-memory file tree. Each node records one path, whether it is a directory, its
 * extension, a validity flag and the date it was added, along with links to its parent and child
 * nodes. TargetFileUtil builds, updates, flattens and stores these trees, and the
 * GetAllChildrenAsList overloads here forward to it.
 */
using System;
using System.IO;
using System.Collections;
using jp.ac.vallano.pepm.entity.db;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity
{
	/* 	Stores necessary information from the FileSystemInfo objects 
	in a tree-like structure. */
	public class TargetFile :System.ICloneable
	{	
		public const string SUPER_ROOT = "SUPER_ROOT";
		private bool _isDirectory;
		private ArrayList _children;
		private string _absolutePath;
		private string _extension;
		private TargetFile _parent;
		private bool _isValid;
		private DateTime _addedDate;
		
		public TargetFile()
		{
			_children = new ArrayList();
		}			
		
		public bool IsDirectory
		{
			get{return _isDirectory;}
			set{_isDirectory = value;}
		}

		public ArrayList Children
		{
			get{
				// Rebuilds an empty list if null was assigned, so callers can always Add to it.
				if(_children == null)
					_children = new ArrayList();

				return _children;
			}
			set{_children = value;}		
		}

		public string AbsolutePath
		{
			get{ return _absolutePath;}
			set{ _absolutePath = value;}
		}
		public string Extension
		{
			get{ return _extension;}
			set{ _extension = value;}
		}
		public TargetFile Parent
		{
			get{return _parent;}
			set{_parent = value;}
		}		
		public bool IsValid
		{
			get{ return _isValid;}
			set{ _isValid = value;}
		}
		public DateTime AddedDate
		{
			get{ return _addedDate;}
			set{ _addedDate = value;}
		}

		public override string ToString()
		{
			return this.AbsolutePath;
		}

		public ArrayList GetAllChildrenAsList()
		{
			return TargetFileUtil.GetChildrenAsList(this);
		}
		public ArrayList GetAllChildrenAsList(ArrayList exts)
		{
			return TargetFileUtil.GetChildrenAsList(this, exts);
		}

		/// <summary>
		/// Copies only the scalar fields: Parent stays null and Children starts empty, so CloneTree
		/// relinks and refills the copy.
		/// </summary>
		public object Clone()
		{
			TargetFile file = new TargetFile();

			file.IsDirectory = IsDirectory;
			file.IsValid = IsValid;	
			file.AbsolutePath = AbsolutePath;
			file.Extension = Extension;
			file.AddedDate = AddedDate;

			return file;
		}

	}

}
