// Stand-in for the outside logging assembly (Alvovio.Logging): only the members the converter
// calls. The file writers added to a category write each line to <LogDirectory>/<name>.log.
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Logging
{
    public enum LogMessageLevels
    {
        Error,
        Warning,
        Information,
        INFO,
        WARN,
        FATAL,
        Comment,
        Critical,
        Informational
    }

    public sealed class LogSingleton
    {
        private static readonly LogSingleton _instance = new LogSingleton();
        private readonly CategoryCollection _categories = new CategoryCollection();

        public static LogSingleton Instance
        {
            get { return _instance; }
        }

        public CategoryCollection Category
        {
            get { return _categories; }
        }

        public void AddLogWriter(string category, FileLogger logWriter)
        {
            _categories[category].Writers.Add(logWriter);
        }
    }

    public class CategoryCollection
    {
        private readonly Dictionary<string, CategoryLogger> _loggers = new Dictionary<string, CategoryLogger>();

        public CategoryLogger this[string category]
        {
            get
            {
                CategoryLogger logger;
                if (!_loggers.TryGetValue(category, out logger))
                {
                    logger = new CategoryLogger();
                    _loggers[category] = logger;
                }
                return logger;
            }
        }
    }

    public class CategoryLogger
    {
        internal readonly List<FileLogger> Writers = new List<FileLogger>();

        public void Write(LogMessageLevels level, string message)
        {
            foreach (FileLogger writer in Writers)
            {
                writer.Write(level, message);
            }
        }
    }

    public class FileLogger
    {
        private readonly string _name;

        public FileLogger(string name)
        {
            _name = name;
        }

        public string LogDirectory { get; set; }

        internal void Write(LogMessageLevels level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine);
            File.AppendAllText(Path.Combine(LogDirectory ?? string.Empty, _name + ".log"), line);
        }
    }
}
