/*
 * Appends timestamped trace entries to a log file under the user's local application data folder,
 * in a subfolder named after the product. Init must run first: it sets the path and the FileInfo
 * that Log and Move depend on. Each Log call writes its lines under one shared lock and then calls
 * Move. Once the file reaches 100 KB, Move renames it to the same name with a trailing underscore,
 * replacing any older backup, and starts a fresh file with a "Continue" entry.
 */
using System;
using System.IO;
using System.Windows.Forms; // Application

namespace BMS_B7
{
    // __TEST_TRACE_LOG_ファイル
    static class Trace
    {
        private const string FileName   = "Trace.log";      // ファイル名

        // --- variable
        static string       TraceFileName   = null;     // ファイル名
        static FileInfo     TraceFileInfo   = null;

        /// <summary>
        /// The limit is 102400 bytes. It is checked only after a whole entry is written, so the
        /// file can pass it by one entry before rotating.
        /// </summary>
        private static int  TraceFileMaxSz  = 1024 * 100;   // 100KB 
        private static object trclock = new object();

        // ファイルサイズオーバーで移動
        private static void Move()
        {
            // -- ファイルサイズ情報更新
            TraceFileInfo.Refresh();

            // FileInfo caches the length, so the Refresh above is needed for a current size; below
            // the limit nothing moves.
            if (TraceFileInfo.Length < TraceFileMaxSz)
                return;

            // -- 旧ファイル削除
            var bakFileName = TraceFileName + "_";
            // File.Move throws if the target exists, so the old backup is deleted first and only
            // one backup is kept. The Continue entry below re-enters Log on the same thread, which
            // the reentrant lock allows. The new file is small, so that nested Move returns at
            // once.
            if (File.Exists(bakFileName))
                File.Delete(bakFileName);

            // -- ファイル移動
            File.Move(TraceFileName, bakFileName);

            // --- 新規ファイル作成
            Log("Trace", "Continue");
        }

        // ファイル名作成
        // ディレクトリ確認
        // 新規ファイル
        public static void Init()
        {
            // -- ファイル名作成
            var parent = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var bms7path = parent + @"\" + Application.ProductName;

            // -- ディレクトリ確認
            if (!Directory.Exists(bms7path))
                Directory.CreateDirectory(bms7path);

            //  -- baファイルクラス定義
            TraceFileName = bms7path + @"\" + Trace.FileName;
            // Kept so Move can re-read the size of the same path after every entry.
            TraceFileInfo = new FileInfo(TraceFileName);

            // -- 新規ファイル
            if (!File.Exists(TraceFileName))
                Log("Trace", "Create");
        }

        // 追記
        public static void Log(string title, Exception ex)
        {
            // The lock keeps entries from different threads from interleaving and stops a rotation
            // while another thread is appending.
            lock (trclock)
            {
                var info = "[" + DateTime.Now.ToString() + "]";
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                info = "[Exception] " + title;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                info = "[ex.Message] " + ex.Message;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                info = "[ex.Source] " + ex.Source;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                info = "[ex.Target] " + ex.TargetSite;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                info = "[ex.Stack]" + "\r\n" + ex.StackTrace;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                File.AppendAllText(TraceFileName, Environment.NewLine);

                Move();
            }
        }

        /// <summary>
        /// Writes a timestamp line, a "[type] info" line and a blank line, then checks the size.
        /// </summary>
        public static void Log(string type, string info)
        {
            lock (trclock)
            {
                var time = "[" + DateTime.Now.ToString() + "]";
                File.AppendAllText(TraceFileName, time + Environment.NewLine);

                info = "[" + type + "] " + info;
                File.AppendAllText(TraceFileName, info + Environment.NewLine);

                File.AppendAllText(TraceFileName, Environment.NewLine);

                Move();
            }
        }
    }
}
