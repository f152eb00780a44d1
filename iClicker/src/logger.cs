/*
 * Writes tagged, timestamped lines through one lazily created instance. The first read of Log
 * opens the file and sets each level flag, so a change to the level setting only takes effect at
 * the next start. Each enabled Debug, Warn, Error, Info or Fatal call formats a line in Cache,
 * which adds it to a shared list and flushes at once, since the list limit is one. CloseLog
 * flushes and then closes the writer. GetSystemInfo is a separate helper that calls the native
 * GetSystemInfo entry point.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace iClicker
{
	/// <summary>
	/// Log service writing to log.txt beside the executable.
	/// The enabled levels are read as a bit mask from log_level.txt.
	/// </summary>
	public class Logger
	{
        public const string REGEDIT_LOGLEVEL = "LogLevel";
        /// <summary>
        /// With a limit of 1, every cached line triggers FlushLog, so each line reaches the file as
        /// soon as it is logged.
        /// </summary>
        private const int MAX_CACHE_COUNT = 1;

        private StreamWriter writer;
        /// <summary>
        /// Shared by all threads through a synchronized wrapper; Cache and FlushLog also lock its
        /// SyncRoot, so formatting, adding and draining happen as one step.
        /// </summary>
        private static ArrayList cacheList;
        private static string logLevel;
        private static Logger log;

        private bool debugFlag;
        private bool warnFlag;
        private bool errorFlag;
        private bool infoFlag;
        private bool fatalFlag;

        /// <summary>
        /// P/Invoke into coredll; the out struct is filled in the field order of SystemInfo.
        /// </summary>
        [DllImport("coredll", EntryPoint = "GetSystemInfo", SetLastError = true)]
        internal static extern void GetSystemInfoCE(out SystemInfo pSI);

        public static Logger Log
        {
            // The getter is synchronized, so two threads reading Log for the first time cannot
            // each create a Logger and open the file twice.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (log == null)
                {
                    log = new Logger();
                    cacheList = ArrayList.Synchronized(new ArrayList(10));

                    int level = 0;
                    try
                    {
                        // Any failure to read or parse the level, including a null from an empty
                        // file, leaves level at 0 with every flag off.
                        logLevel = FetchLogLevel();
                        level = int.Parse(logLevel);
                    }
                    catch
                    {
                        level = 0;
                    }

                    // Each flag tests one bit of LevelType; for example, 20 (16 + 4) turns on Info
                    // and Debug only, and 31 turns on all five.
                    if ((level & (int)LevelType.Info) == (int)LevelType.Info)
                        log.IsInfo = true;
                    if ((level & (int)LevelType.Warn) == (int)LevelType.Warn)
                        log.IsWarn = true;
                    if ((level & (int)LevelType.Debug) == (int)LevelType.Debug)
                        log.IsDebug = true;
                    if ((level & (int)LevelType.Error) == (int)LevelType.Error)
                        log.IsError = true;
                    if ((level & (int)LevelType.Fatal) == (int)LevelType.Fatal)
                        log.IsFatal = true;
                }
                return log;
            }
        }

        public bool IsDebug
        {
            get { return debugFlag; }
            set { debugFlag = value; }
        }

        public bool IsWarn
        {
            get { return warnFlag; }
            set { warnFlag = value; }
        }

        public bool IsError
        {
            get { return errorFlag; }
            set { errorFlag = value; }
        }

        public bool IsInfo
        {
            get { return infoFlag; }
            set { infoFlag = value; }
        }

        public bool IsFatal
        {
            get { return fatalFlag; }
            set { fatalFlag = value; }
        }

        private Logger()
        {
            string path = FetchLogPath();
            // Opens the file for append and shares read/write access, so other programs can read
            // the log while this one holds it open.
            writer = new StreamWriter(File.Open(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
        }

        public void Debug(string message)
        {
            if (debugFlag)
                Cache(DateTime.Now.ToUniversalTime(), "[Debug]", GetCurrentThreadID(), message);
        }

        public void Warn(string message)
        {
            if (warnFlag)
                Cache(DateTime.Now.ToUniversalTime(), "[Warn]", GetCurrentThreadID(), message);
        }

        public void Error(string message)
        {
            if (errorFlag)
                Cache(DateTime.Now.ToUniversalTime(), "[Error]", GetCurrentThreadID(), message);
        }

        public void Info(string message)
        {
            if (infoFlag)
                Cache(DateTime.Now.ToUniversalTime(), "[Info]", GetCurrentThreadID(), message);
        }

        public void Fatal(string message)
        {
            if (fatalFlag)
                Cache(DateTime.Now.ToUniversalTime(), "[Fatal]", GetCurrentThreadID(), message);
        }

        public void FlushLog()
        {
            // Cache calls this while it already holds the same lock; Monitor locks are re-entrant,
            // so the nested lock does not block.
            lock (cacheList.SyncRoot)
            {
                try
                {
                    while (cacheList.Count > 0)
                    {
                        writer.Write(cacheList[0].ToString());
                        // An entry is removed only after it is written, so a write that throws
                        // leaves it and the rest queued for the next flush, and the exception is
                        // dropped.
                        cacheList.RemoveAt(0);
                    }
                    writer.Flush();
                }
                catch
                {
                }
            }
        }

        public void CloseLog()
        {
            FlushLog();
            if (writer != null)
                writer.Close();
        }

        private static string FetchLogPath()
        {
            // Uses the directory of the executing assembly's first module, so the log sits beside
            // the binary whatever the working directory is.
            string dir = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "log.txt");
        }

        private static string FetchLogLevel()
        {
            string dir = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            dir = Path.GetDirectoryName(dir);
            try
            {
                // Only the first line is read; a missing file yields "0", which turns every level
                // off.
                StreamReader reader = new StreamReader(File.OpenRead(Path.Combine(dir, "log_level.txt")));
                string level = reader.ReadLine();
                reader.Close();
                return level;
            }
            catch (Exception)
            {
                return "0";
            }
        }

        private void Cache(DateTime date, string level, int threadId, string message)
        {
            lock (cacheList.SyncRoot)
            {
                StringBuilder sb = new StringBuilder(256);
                // The line holds the tag, tick count, UTC time, thread id and message, separated
                // by tabs and ended by a newline; the time uses DateTime's default string form.
                sb.Append(level).Append("\t").Append(Environment.TickCount).Append("\t").Append(date).Append("\t").Append(threadId).Append("\t").Append(message).Append("\n");
                cacheList.Add(sb.ToString());
                if (cacheList.Count >= MAX_CACHE_COUNT)
                    FlushLog();
            }
        }

        public static int GetCurrentThreadID()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        public static SystemInfo GetSystemInfo()
        {
            SystemInfo info = new SystemInfo();
            try
            {
                GetSystemInfoCE(out info);
            }
            catch (Exception)
            {
            }
            // If the native call throws, the struct is returned as first created, with every field
            // zero.
            return info;
        }

        /// <summary>
        /// Each level has its own bit, so one number in the level file can combine any of them.
        /// </summary>
        private enum LevelType : int
        {
            Info = 16,
            Warn = 8,
            Debug = 4,
            Error = 2,
            Fatal = 1,
        }

        public enum ProcessorArchitecture : short
        {
            Intel = 0,
            MIPS = 1,
            Alpha = 2,
            PPC = 3,
            SHX = 4,
            ARM = 5,
            IA64 = 6,
            Alpha64 = 7,
            Unknown = -1,
        }

        public enum ProcessorType : int
        {
            Intel_386 = 386,
            Intel_486 = 486,
            Intel_Pentium = 586,
            Intel_PentiumII = 686,
            Intel_IA64 = 2200,
            MIPS_R4000 = 4000,
            Alpha_21064 = 21064,
            PPC_403 = 403,
            PPC_601 = 601,
            PPC_603 = 603,
            PPC_604 = 604,
            PPC_620 = 620,
            Hitachi_SH3 = 10003,
            Hitachi_SH3E = 10004,
            Hitachi_SH4 = 10005,
            Motorola_821 = 821,
            SHx_SH3 = 103,
            SHx_SH4 = 104,
            StrongARM = 2577,
            ARM720 = 1824,
            ARM820 = 2080,
            ARM920 = 2336,
            ARM_7TDMI = 70001,
        }

        /// <summary>
        /// Field order and sizes must match what the native call writes through the out parameter;
        /// wReserved fills the slot that follows ProcessorArchitecture.
        /// </summary>
        public struct SystemInfo
        {
            public ProcessorArchitecture ProcessorArchitecture;
            internal ushort wReserved;
            public int PageSize;
            public int MinimumApplicationAddress;
            public int MaximumApplicationAddress;
            public int ActiveProcessorMask;
            public int NumberOfProcessors;
            public ProcessorType ProcessorType;
            public int AllocationGranularity;
            public short ProcessorLevel;
            public short ProcessorRevision;
        }
    }
}
