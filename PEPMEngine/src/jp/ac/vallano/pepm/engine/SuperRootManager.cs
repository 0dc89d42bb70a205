/*
 * Keeps one shared in-memory tree of TargetFile nodes under a single super root and keeps it in
 * step with a Firebird database. Each mutating method is synchronized on the instance, waits for
 * the busy flag to clear, and sets it. It then opens a connection from DBManager, hands the tree
 * and connection to TargetFileUtil, and closes the connection and clears the flag in finally
 * blocks. GetSuperRoot is not synchronized and only spins on the flag, so reads wait out a running
 * mutation without taking the monitor. InitSuperRoot discards the current children and rebuilds
 * them from the database.
 */
using System;
using System.Runtime.CompilerServices;
using FirebirdSql.Data.FirebirdClient;
using jp.ac.vallano.pepm.entity;
using jp.ac.vallano.pepm.entity.db;
using jp.ac.vallano.pepm.engine;

namespace jp.ac.vallano.pepm.engine
{
    /// <summary>
    /// SuperRootを管理するマネージャクラス
    /// マネージャはシングルトンインスタンス
    /// </summary>
    public sealed class SuperRootManager
    {
        /// <summary>
        /// Created when the type initializes; the static field initializer runs before the static
        /// constructor body, which only touches _superRoot.
        /// </summary>
        private static SuperRootManager instance = new SuperRootManager();

        // SuperRoot
        private static TargetFile _superRoot;

        /// <summary>
        /// Volatile so a thread spinning in Wait sees another thread's change to the flag instead
        /// of a cached value.
        /// </summary>
        private volatile bool _superRootLock = false;

        /// <summary>
        /// SuperRootのディレクトリツリーのマネージャを返す
        /// </summary>
        public static SuperRootManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// インスタンス生成時にスーパールートを作成
        /// </summary>
        static SuperRootManager()
        {
            // Built once per type initialization; a null Parent marks it as the top of the tree.
            _superRoot = new TargetFile();
            _superRoot.AbsolutePath = TargetFile.SUPER_ROOT;
            _superRoot.IsDirectory = true;
            _superRoot.Parent = null;
        }

        /// <summary>
        /// SuperRootを返す
        /// </summary>
        /// <returns>SuperRoot</returns>
        public TargetFile GetSuperRoot()
        {
            // Returns the live shared root object, so callers see later changes made by the
            // mutating methods.
            this.Wait();
            return _superRoot;
        }

        /// <summary>
        /// SuperRootを初期化
        /// DBからファイルをロードする
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InitSuperRoot()
        {
            this.Wait();
            this._superRootLock = true;
            try
            {
                // Cleared before the rebuild so nodes from an earlier load do not remain next to
                // the reloaded ones.
                _superRoot.Children = null;  // 一度リセット
                FbConnection conn = DBManager.GetFbConnection();
                try
                {
                    TargetFileUtil.BuildTreeFromDB(_superRoot, conn);
                }
                finally
                {
                    DBManager.CloseDBConnection(conn);
                }
            }
            finally
            {
                this._superRootLock = false;
            }
        }

        /// <summary>
        /// サブツリーの追加
        /// </summary>
        /// <param name="path">サブツリーの絶対パス</param>
        /// <param name="valid">スーパールートに直接追加されるか</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSubTree(string path, bool valid, DateTime addedDate)
        {
            this.Wait();
            this._superRootLock = true;
            try
            {
                // The subtree is attached in memory first, then the same node is written to the
                // database.
                TargetFile subRoot = TargetFileUtil.BuildTree(path, _superRoot, valid, addedDate);

                FbConnection conn = DBManager.GetFbConnection();
                try
                {
                    TargetFileUtil.AddTargetFileToDB(subRoot, conn);
                }
                finally
                {
                    DBManager.CloseDBConnection(conn);
                }
            }
            finally
            {
                this._superRootLock = false;
            }
        }

        /// <summary>
        /// スーパールート直下の指定時間から更新のあったサブツリーを更新する
        /// </summary>
        /// <param name="previousTime">指定時間</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateTargetFolders(DateTime previousTime)
        {
            this.Wait();
            this._superRootLock = true;
            try
            {
                FbConnection conn = DBManager.GetFbConnection();
                try
                {
                    TargetFileUtil.UpdateTree(_superRoot, previousTime, conn);
                }
                finally
                {
                    DBManager.CloseDBConnection(conn);
                }
            }
            finally
            {
                this._superRootLock = false;
            }
        }

        /// <summary>
        /// サブツリーの削除
        /// </summary>
        /// <param name="path">削除するサブツリーの絶対パス</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteSubTree(string path)
        {
            this.Wait();
            this._superRootLock = true;
            TargetFile tf = null;

            // スーパールートからpathと一致するサブツリーを探す
            for (int i = 0; i < _superRoot.Children.Count; i++)
            {
                tf = (TargetFile)_superRoot.Children[i];
                if (tf.AbsolutePath.Equals(path))
                {
                    break;
                }
                else
                {
                    // Reset on each miss so tf is null after a full scan with no match.
                    tf = null;
                }
            }

            // 一致するサブツリーが見つからなければ何もしない
            try
            {
                if (tf != null)
                {
                    FbConnection conn = DBManager.GetFbConnection();
                    try
                    {
                        TargetFileUtil.DeleteTargetFileFromDB(tf, conn);
                    }
                    finally
                    {
                        DBManager.CloseDBConnection(conn);
                    }
                    // Removed from memory only after the database delete returns; if that call
                    // throws, the node stays in the tree.
                    _superRoot.Children.Remove(tf);
                }
            }
            finally
            {
                this._superRootLock = false;
            }
        }

        /// <summary>
        /// Super Root Lockのためのメソッド
        /// </summary>
        private void Wait()
        {
            // Busy-waits without sleeping or yielding, consuming CPU until the flag is cleared in
            // another method's finally block.
            do
            {
                // do nothing
            } while (this._superRootLock);
        }

    }

}
