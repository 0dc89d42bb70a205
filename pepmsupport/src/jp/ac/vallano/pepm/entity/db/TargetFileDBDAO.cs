/*
 * Reads and writes rows of the Firebird TARGET_FILE table, one row per file or directory, keyed by
 * absolute path. Callers pass an FbConnection that they own, and the class holds no state of its
 * own. Booleans are stored as CHAR(1) 'T' or 'F' and a parent is stored as its path, so rows form
 * a tree that FindTargetFiles reads one level at a time. Every method catches its exceptions and
 * only writes them to the console, so a failed call returns normally with false, an empty or
 * partial list, or no change.
 */
using System;
using System.Collections;
using FirebirdSql.Data.FirebirdClient;

namespace jp.ac.vallano.pepm.entity.db
{
	/// <summary>
	/// Summary description for TargetFileDBDAO.
	/// </summary>
	public class TargetFileDBDAO
	{
		public const String TABLE = "TARGET_FILE";

		//field
		public const string IS_DIRECTORY = "IS_DIRECTORY";
		public const string ABSOLUTE_PATH = "ABSOLUTE_PATH";
		public const string EXTENSION = "EXTENSION";
		public const string PARENT_PATH = "PARENT_PATH";
		public const string IS_VALID = "IS_VALID";
		public const string ADDED_DATE = "ADDED_DATE";

		//param
		public const string PARAM_IS_DIRECTORY = "@IS_DIRECTORY";
		public const string PARAM_ABSOLUTE_PATH = "@ABSOLUTE_PATH";
		public const string PARAM_EXTENSION = "@EXTENSION";
		public const string PARAM_PARENT_PATH = "@PARENT_PATH";
		public const string PARAM_IS_VALID = "@IS_VALID";
		public const string PARAM_ADDED_DATE = "@ADDED_DATE";

		/// <summary>
		/// Stored in CHAR(1) columns because the table uses CHAR instead of BOOLEAN; any other
		/// stored character reads back as false.
		/// </summary>
		private const char TRUE = 'T';
		private const char FALSE = 'F';
		
		public TargetFileDBDAO()
		{
		}

		public bool IsTableExist(FbConnection conn)
		{
			bool exists = false;

			try
			{
                // RDB$RELATIONS is Firebird's system table of tables and views; the
                // RDB$VIEW_SOURCE IS NULL test drops views, so only a real table named TARGET_FILE
                // counts. The name is matched exactly, in upper case.
                string sql = "SELECT COUNT(RDB$RELATION_NAME)" +
                   "FROM RDB$RELATIONS " +
                   "WHERE (RDB$RELATION_NAME = 'TARGET_FILE')" +
                   "AND RDB$VIEW_SOURCE IS NULL";
				FbCommand cmd = new FbCommand(sql, conn);
				int count = Convert.ToInt32(cmd.ExecuteScalar());
						
				if (count > 0) 
				{
					exists = true;
				}
			}
			catch (Exception e)
			{
				exists = false;

				Console.WriteLine("TargetFileDBDAO.isTableExists: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}

			return exists;
		}


		/// <summary>
		/// Throws, and the exception is printed and swallowed, if the table already exists, so
		/// callers check IsTableExist first.
		/// </summary>
		public void CreateTable(FbConnection conn)
		{
			try
			{
				//When using FirebirdSql, field type should be CHAR instead of BOOLEAN 
				String create = "CREATE TABLE " + "TARGET_FILE" + 
					" (" + 
						ABSOLUTE_PATH + "  VARCHAR(250) NOT NULL, " +
						IS_DIRECTORY + "  CHAR(1), " +
						EXTENSION + "  VARCHAR(50), " +
						PARENT_PATH + "  VARCHAR(250), " +
						IS_VALID + "  CHAR(1), " +
						ADDED_DATE + "  TIMESTAMP, " +
						"PRIMARY KEY (" + ABSOLUTE_PATH + ")" + 
					")";
				
				FbCommand cmd = new FbCommand(create, conn);
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Console.WriteLine("TargetFileDBDAO.createTable: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// The ABSOLUTE_PATH primary key makes inserting a path twice fail; that failure is printed
		/// without a stack trace and the row is not written.
		/// </summary>
		public void InsertTargetFile(TargetFile targetFile, FbConnection conn)
		{
			string insert = 
				"INSERT INTO " + 
				"TARGET_FILE(" +
				ABSOLUTE_PATH + ", " +
				IS_DIRECTORY + ", " +
				EXTENSION + ", " +
				PARENT_PATH + ", " +
				IS_VALID + ", " +
				ADDED_DATE +
				") "  +
				"VALUES  " + 
				"(" +
				"@" + ABSOLUTE_PATH + ", " +
				"@" + IS_DIRECTORY + ", " +
				"@" + EXTENSION + ", " +
				"@" + PARENT_PATH + ", " +
				"@" + IS_VALID + ", " +
				"@" + ADDED_DATE +
				") ";
			try
			{
                FbCommand command = new FbCommand(insert, conn);
                command.Parameters.Add(PARAM_ABSOLUTE_PATH, FbDbType.VarChar).Value = targetFile.AbsolutePath;

			    if (targetFile.IsDirectory)
			    {
				    command.Parameters.Add(PARAM_IS_DIRECTORY, FbDbType.Char).Value = TRUE;
			    }
			    else
			    {
				    command.Parameters.Add(PARAM_IS_DIRECTORY, FbDbType.Char).Value = FALSE;
			    }

			    command.Parameters.Add(PARAM_EXTENSION, FbDbType.VarChar).Value = targetFile.Extension;
			    // A file with no Parent gets a NULL parent path; since PARENT_PATH = @PARENT_PATH
			    // never matches NULL, FindTargetFiles never returns such rows.
			    if (targetFile.Parent != null)
			    {
				    command.Parameters.Add(PARAM_PARENT_PATH, FbDbType.VarChar).Value = targetFile.Parent.AbsolutePath;
			    }
			    else
			    {
				    command.Parameters.Add(PARAM_PARENT_PATH, FbDbType.VarChar).Value = DBNull.Value;
			    }

			    if (targetFile.IsValid)
			    {
				    command.Parameters.Add(PARAM_IS_VALID, FbDbType.Char).Value = TRUE;
			    }
			    else
			    {
				    command.Parameters.Add(PARAM_IS_VALID, FbDbType.Char).Value = FALSE;
			    }

			    command.Parameters.Add(PARAM_ADDED_DATE, FbDbType.Char).Value = targetFile.AddedDate;

			    command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Console.WriteLine("TargetFileDBDAO.InsertTargetFile: " + e.Message);
			}
		}

		/// <summary>
		/// absolutePath is the row's current key and targetFile.AbsolutePath its new one, so one
		/// call can also rename: passing old path a/x with a target whose path is a/y moves the row
		/// to a/y. If no row has the old path, nothing changes and no error is reported.
		/// </summary>
		public void UpdateTargetFile(TargetFile targetFile, string absolutePath, FbConnection conn)
		{
			// Two separate parameters are needed because the path appears twice, once as the new
			// value in SET and once as the old key in WHERE.
			String absolutePath1 = "@ABSOLUTE_PATH1";
			String absolutePath2 = "@ABSOLUTE_PATH2";

			String update = "UPDATE " + "TARGET_FILE" +
				" SET " + 
				"ABSOLUTE_PATH=" + absolutePath1 + ", " +  
				"IS_DIRECTORY=" + "@" + IS_DIRECTORY + ", " +  
				"EXTENSION=" + "@" + EXTENSION + ", " +  
				"PARENT_PATH=" + "@" + PARENT_PATH + ", " +  
				"IS_VALID=" + "@" + IS_VALID + ", " +  
				"ADDED_DATE=" + "@" + ADDED_DATE +  
				" WHERE " + ABSOLUTE_PATH + "=" + absolutePath2;
			try
			{
                FbCommand cmd = new FbCommand(update, conn);
                cmd.Parameters.Add(absolutePath1, FbDbType.VarChar).Value = targetFile.AbsolutePath;

                if (targetFile.IsDirectory)
                {
                    cmd.Parameters.Add(PARAM_IS_DIRECTORY, FbDbType.Char).Value = TRUE;
                }
                else
                {
                    cmd.Parameters.Add(PARAM_IS_DIRECTORY, FbDbType.Char).Value = FALSE;
                }

                cmd.Parameters.Add(PARAM_EXTENSION, FbDbType.VarChar).Value = targetFile.Extension;
                if (targetFile.Parent != null)
                {
                    cmd.Parameters.Add(PARAM_PARENT_PATH, FbDbType.VarChar).Value = targetFile.Parent.AbsolutePath;
                }
                else
                {
                    cmd.Parameters.Add(PARAM_PARENT_PATH, FbDbType.VarChar).Value = DBNull.Value;
                }

                if (targetFile.IsValid)
                {
                    cmd.Parameters.Add(PARAM_IS_VALID, FbDbType.Char).Value = TRUE;
                }
                else 
                {
                    cmd.Parameters.Add(PARAM_IS_VALID, FbDbType.Char).Value = FALSE;
                }

                cmd.Parameters.Add(PARAM_ADDED_DATE, FbDbType.Char).Value = targetFile.AddedDate;
                cmd.Parameters.Add(absolutePath2, FbDbType.VarChar).Value = absolutePath;

                cmd.ExecuteNonQuery();
            }
			catch (Exception e)
			{
				Console.WriteLine("TargetFileDBDAO.UpdateTargetFile: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Returns the direct children of parentPath as TargetFile objects, or an empty list when
		/// none match or the query fails.
		/// </summary>
		public ICollection FindTargetFiles(string parentPath, FbConnection conn)
		{
			ArrayList targetFileList = new ArrayList();

			String find = "SELECT * FROM " + TABLE + 
				" WHERE " + 
					PARENT_PATH + "=" + "@" + PARENT_PATH;

			try
			{
				FbCommand cmd = new FbCommand(find, conn);
				cmd.Parameters.Add(PARAM_PARENT_PATH, FbDbType.VarChar).Value = parentPath;
				
				TargetFile targetFile;

				// The using blocks dispose the reader and the command even when reading a row
				// throws.
				using (cmd)
				using (FbDataReader dr = cmd.ExecuteReader())
				while (dr.Read())
				{
					targetFile = new TargetFile();

					// Columns are read by position, so this relies on SELECT * returning them in
					// CREATE TABLE order: 0 path, 1 directory flag, 2 extension, 3 parent path, 4
					// valid flag, 5 added date.
					targetFile.AbsolutePath = dr.GetString(0);

					// A NULL or empty value in a column read here throws; the catch then ends the
					// loop and the rows added so far are returned.
					if (dr.GetString(1).ToCharArray()[0].Equals(TRUE))
					{
						targetFile.IsDirectory = true;
					}
					else
					{
						targetFile.IsDirectory = false;
					}

					targetFile.Extension = dr.GetString(2);
					if (dr.GetString(4).ToCharArray()[0].Equals(TRUE))
					{
						targetFile.IsValid = true;
					}
					else
					{
						targetFile.IsValid = false;
					}
					targetFile.AddedDate = dr.GetDateTime(5);

					targetFileList.Add(targetFile);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("TargetFileDBDAO.FindTargetFile: " + e.Message);
				Console.WriteLine(e.StackTrace);
			}

			return targetFileList;
		}

		/// <summary>
		/// Deletes the one row with this path, if there is one; finding no match is not treated as
		/// an error.
		/// </summary>
		public void DeleteTargetFile(string absolutePath, FbConnection conn)
		{
			String delete = "DELETE FROM " + 
				TABLE + " WHERE " + 
				ABSOLUTE_PATH + "=" + "@" + ABSOLUTE_PATH;

			try
			{
				FbCommand cmd = new FbCommand(delete, conn);
				cmd.Parameters.Add(PARAM_ABSOLUTE_PATH, FbDbType.VarChar).Value = absolutePath;
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				Console.WriteLine("TargetFileDBDAO.DeleteTargetFile: " + e.Message);
			}
		}
	}
}
