using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    /// <summary>
    /// A working folder laid out as a user's: the built program with its config and mapping files,
    /// and the sample ESM export of stubs/esm in esm\. The program runs there under Mono.
    /// </summary>
    internal sealed class ConverterRun : IDisposable
    {
        public const string ConfigFile = "ESMPolicyToCCSStandard.exe.config";
        public static readonly string RepositoryRoot = FindRepositoryRoot();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "esm2ccs-" + Guid.NewGuid().ToString("N"));

        public ConverterRun()
        {
            Directory.CreateDirectory(Folder);
            string programFolder = Path.Combine(RepositoryRoot, "src", "bin");
            foreach (string file in new[] { "ESMPolicyToCCSStandard.exe", ConfigFile, "CCSTargetTypesMapping.xml", "ESMTargetTypesMapping.xml", "AppModule.xml" })
            {
                File.Copy(Path.Combine(programFolder, file), Path.Combine(Folder, file));
            }
            string sample = Path.Combine(RepositoryRoot, "stubs", "esm");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, "esm", file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The copy of the program points at the folder the build puts the stand-in assembly in.
            SetSetting("ReferencedAssemblyLocation", Path.Combine(RepositoryRoot, "stubs", "bin") + Path.DirectorySeparatorChar);
        }

        public string Output { get; private set; }

        /// <summary>
        /// The part of the output from the heading of the critical messages on.
        /// </summary>
        public string CriticalMessages
        {
            get { return Output.Substring(Output.IndexOf("Critical messages encountered during migration:")); }
        }

        public void SetSetting(string key, string value)
        {
            string config = Path.Combine(Folder, ConfigFile);
            XmlDocument document = new XmlDocument();
            document.Load(config);
            ((XmlElement)document.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']")).SetAttribute("value", value);
            document.Save(config);
        }

        public void Replace(string file, string text, string replacement)
        {
            string path = Path.Combine(Folder, file);
            string content = File.ReadAllText(path);
            Assert(content.Contains(text), text + " is not in " + file);
            File.WriteAllText(path, content.Replace(text, replacement));
        }

        /// <summary>
        /// Converts the sample policy with its security content and the given options, and reads
        /// the standard written to the working folder.
        /// </summary>
        public XmlDocument Convert(params string[] options)
        {
            Run(new[] { "-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml" }.Concat(options).ToArray());
            return Load("Standard - SamplePolicy.xml");
        }

        public XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(Folder, file));
            return document;
        }

        public string Run(params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ESMPolicyToCCSStandard.exe " + string.Join(" ", arguments.Select(a => "\"" + a + "\"")));
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("The program did not end within a minute.");
                }
                Output = output.Result + error.Result;
            }
            return Output;
        }

        /// <summary>
        /// The XPath of a section of the standard, from its name and the names of the sections
        /// above it.
        /// </summary>
        public static string Section(params string[] names)
        {
            return "/standard" + string.Concat(names.Select(name => "/section[@name=\"" + name + "\"]"));
        }

        /// <summary>
        /// The Result expressions of a check's algorithm, each as "field operator value".
        /// </summary>
        public static string[] Results(XmlNode check)
        {
            return check.SelectNodes("algorithm/procedure/expression[starts-with(@name,'Result')]/text").Cast<XmlElement>()
                .Select(text => text.GetAttribute("field") + " " + text.GetAttribute("operator") + " " + text.GetAttribute("value")).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        private static string FindRepositoryRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs", "esm")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }
}
