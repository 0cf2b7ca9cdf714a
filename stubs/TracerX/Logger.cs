// Stand-in for the TracerX logging library, which can't be had here: only the members the program
// calls, writing plain text lines to a file in DefaultBinaryFile.Directory.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TracerX
{
    public class Logger
    {
        private readonly string name;

        private Logger(string name)
        {
            this.name = name;
        }

        public static BinaryFile DefaultBinaryFile { get; } = new BinaryFile();

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        /// <summary>
        /// Logs entry into the calling method now and its exit when the result is disposed.
        /// </summary>
        public IDisposable InfoCall([CallerMemberName] string method = "")
        {
            Info("{" + method);
            return new CallExit(this, method);
        }

        public void Info(object message)
        {
            DefaultBinaryFile.Write("INFO", name, message);
        }

        public void Error(object message)
        {
            DefaultBinaryFile.Write("ERROR", name, message);
        }

        public static class Xml
        {
            /// <summary>
            /// The stand-in has no settings of its own; it only tells whether the file is there.
            /// </summary>
            public static bool Configure(FileInfo file)
            {
                return file.Exists;
            }
        }

        public class BinaryFile
        {
            private StreamWriter writer;

            public string Directory { get; set; }

            public string FullPath { get; private set; }

            /// <summary>
            /// Opens (appending to) the log file named after the program in Directory, expanding
            /// environment variables and accepting backslash separators.
            /// </summary>
            public bool Open()
            {
                lock (this)
                {
                    string folder = Environment.ExpandEnvironmentVariables(Directory ?? "").Replace('\\', Path.DirectorySeparatorChar);
                    System.IO.Directory.CreateDirectory(folder);
                    string program = Path.GetFileNameWithoutExtension((Assembly.GetEntryAssembly() ?? typeof(Logger).Assembly).Location);
                    FullPath = Path.Combine(folder, program + ".log");
                    writer?.Dispose();
                    writer = new StreamWriter(FullPath, true) { AutoFlush = true };
                    return true;
                }
            }

            internal void Write(string level, string logger, object message)
            {
                lock (this)
                {
                    writer?.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, logger, message);
                }
            }
        }

        private class CallExit : IDisposable
        {
            private readonly Logger logger;
            private readonly string method;

            public CallExit(Logger logger, string method)
            {
                this.logger = logger;
                this.method = method;
            }

            public void Dispose()
            {
                logger.Info("}" + method);
            }
        }
    }
}
