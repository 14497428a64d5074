/*
 * Sets up Serilog logging and exposes it through LogFront.Log. The first access to that property
 * creates a LogIF, whose constructor calls LogImpl.constructLogger. That call picks a writable
 * file name in a folder under the user's profile, builds a logger that writes to the debugger and
 * to a daily-rolled file, and installs it as Serilog's global Log.Logger. LogIF methods pass each
 * message on at the matching level.
 */
using Serilog;
using Serilog.Core;
using System;
using System.IO;

namespace LogCrap
{

    public class LogIF
    {
        public Logger betterLogger;

        /// <summary>
        /// Each new instance builds its own logger and replaces the global one.
        /// </summary>
        public LogIF()
        {
            betterLogger = LogImpl.constructLogger();
        }

        public void Information(string s)
        {
            betterLogger.Information(s);
        }

        public void Warning(string s)
        {
            betterLogger.Warning(s);
        }

        public void Error(string s, Exception e = null)
        {
            betterLogger.Error(e, s);
        }

        public void Debug(string s)
        {
            betterLogger.Debug(s);
        }

        public void Fatal(string s)
        {
            betterLogger.Fatal(s);
        }
    }

    public class LogImpl
    {

        /// <summary>
        /// Holds the most recently built logger; every constructLogger call overwrites it.
        /// </summary>
        public static Serilog.Core.Logger aLoggerWeWillNeverForget = null;

        /// <summary>
        /// Creates the folder when it is missing and returns its path, on every call.
        /// </summary>
        private static string GetLogPath()
        {
            var AddInDataDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var ProgramLogDir = Path.Combine(AddInDataDir, "SolneZa");
            Directory.CreateDirectory(ProgramLogDir);
            return ProgramLogDir;
        }

        /// <summary>
        /// Tries numbered names built from the stem: for qto_seri.log it opens qto_seri0.log,
        /// creating it if absent, then qto_seri1.log and so on, and returns the first path that
        /// opens writable. An IOException, such as a file held by another process, is traced and
        /// moves on to the next number.
        /// </summary>
        public static string GetLogFileName(string stem)
        {
            var fileName = Path.GetFileNameWithoutExtension(stem);
            var extension = Path.GetExtension(stem);
            var counter = 0;
            var trypath = "";

            while (true)
            {
                string nextTryFile = fileName + counter + extension;
                trypath = Path.Combine(GetLogPath(), nextTryFile);

                try
                {
                    using (FileStream fs = new FileStream(trypath, FileMode.OpenOrCreate))
                    {
                        if (fs.CanWrite)
                        {
                            break;
                        }
                    }
                }
                catch (IOException ex)
                {
                    System.Diagnostics.Trace.Write(ex.Message + ex.StackTrace);
                    ++counter;
                }
            }

            return trypath;
        }

        public static Serilog.Core.Logger constructLogger()
        {
            var logName = "qto_seri.log";
            var fullFilePath = LogImpl.GetLogFileName(logName);
            var template = @"QTO [{Timestamp:HH:mm:ss.fff} {Level:u3}] {Message:lj}{NewLine}{Exception}";

            // Debug is the lowest level passed, so every LogIF method reaches both the debugger
            // output and the file, which Serilog rolls to a new file each day.
            aLoggerWeWillNeverForget = new LoggerConfiguration()
            .MinimumLevel.Debug()
                              .WriteTo.Debug(outputTemplate: template)
                              .WriteTo.File(fullFilePath, outputTemplate: template, rollingInterval: RollingInterval.Day)
                              .CreateLogger();

            // Serilog's static Log now points at this logger, so the next line and any other
            // static Log calls go to it.
            Log.Logger = aLoggerWeWillNeverForget;
            Log.Information("Log file is at {0}", fullFilePath);

            return aLoggerWeWillNeverForget;
        }
    }

    public static class LogFront
    {

        private static LogIF _Log = null;
        /// <summary>
        /// Creates the LogIF on first access and logs a warning at that point; later calls reuse
        /// the same instance.
        /// </summary>
        public static LogIF Log
        {
            get
            {
                if (_Log == null)
                {
                    _Log = new LogIF();
                    _Log.Warning("it appears _Log is empty, and we have to init again.");
                }
                return _Log;
            }
        }
    }
}
