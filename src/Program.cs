/*
 * Console entry point that copies assemblies named in the app settings into the current directory,
 * checks the arguments, runs StandardCreator on them, and finally prints the critical messages
 * other classes added to CriticalMessages during migration. Exceptions are caught at three levels,
 * so Main itself only reports them in red and returns normally.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    public class MainProgram
    {
        #region private members
        private const string VERSION = "-v";

        /// <summary>
        /// Static list for the whole run; the converter appends to it and ShowCriticalMessages
        /// reads it after Run returns.
        /// </summary>
        private static List<string> _criticalMessages = new List<string>();
        #endregion

        // Application entry point.
        static public void Main(string[] args)
        {
            try
            {
                // Runs before the arguments are checked, so even the usage or version output needs
                // the assembly copy to succeed.
                CopyReferencedDlls();

                if (ValidateUsage(args))
                {
                    Run(args);

                    ShowCriticalMessages();
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;

                // Wrap around text if it indicates a strong name verification exception
                if (e.GetType() == typeof(FileNotFoundException) && e.Message.StartsWith("Could not load file or assembly"))
                {
                    Console.WriteLine("The application could not run as it could not load the required assemblies. Please refer to section 'Using the ESM Policy To CCS Standard Utility' of the utility documentation for more details.");
                    Console.WriteLine();
                }

                Console.WriteLine("Exception Thrown : {0}", e.Message);
                Console.ResetColor();
            }
        }
		
		static public void DisplayUsage()
        {
            Console.WriteLine(Alvovio.CSM.ESM.ESMPolicyToCCSStandardConverter.LocalizableResources.UsageDisplay);
        }

        private static void CreateCCSStandardFromESMPolicy(string[] arguments)
        {
            StandardCreator standardCreator = new StandardCreator();
            // Initialize sits outside the inner try, so its exceptions reach Run's catch and are
            // logged in full, while failures in CreateCCSStandard log only their message.
            standardCreator.Initialize(arguments);
            try
            {
                standardCreator.CreateCCSStandard();
            }
            catch(Exception e)
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, e.Message);
            }
        }

        private static void Run(string[] args)
        {
            try
            {
                CreateCCSStandardFromESMPolicy(args);
            }
            catch (Exception e)
            {
                Logger.DisplayAndLogException(e);
            }
        }

        private static void CopyReferencedDlls()
        {
            // Copy referenced assemblies
            String[] referencedAssemblies = System.Configuration.ConfigurationManager.AppSettings.Get("ReferencedAssemblies").Split(new char[] { ',' });

            // Copy each referenced assembly from SharedAssemblies folder to input folder
            foreach (String referencedAssembly in referencedAssemblies)
            {
                String referencedAssemblyToCopy = referencedAssembly.Trim();

                if (!String.IsNullOrEmpty(referencedAssemblyToCopy))
                {
                    // Location and name are joined by plain concatenation, so the location must
                    // end in a separator: "C:\lib\" and "a.dll" give "C:\lib\a.dll".
                    FileInfo fileInfo = new FileInfo(System.Configuration.ConfigurationManager.AppSettings.Get("ReferencedAssemblyLocation") + referencedAssemblyToCopy);

                    try
                    {
                        // Copies into the current working directory, overwriting a file of the
                        // same name.
                        fileInfo.CopyTo(@".\" + referencedAssemblyToCopy, true);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // This exception is thrown in the scenario wherein the project is built first time i.e. all assemblies are copied;
                        // second time build is performed each assemblies are again copied i.e. it is a replace scenario which
                        // results into an IO exception if it had been locked by a process
                        if (File.Exists(@".\" + referencedAssemblyToCopy))
                        {
                            // Before throwing an error also check if the file exists at the expected location, if it exists then skip throwing exceptions
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine(ex.Message);
                            Console.ResetColor();
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        private static bool ValidateUsage(string[] args)
        {
            // With no arguments, only the usage text is shown and nothing runs.
            if (args.Length <= 0)
            {
                DisplayUsage();
                return false;
            }

            // check if the usage is for version number
            if (args.Length == 1)
            {
                // A lone "-v" prints the version and stops the run; the comparison is exact and
                // case-sensitive, so "-V" alone goes on to Run.
                if (String.Equals(args[0], VERSION))
                {
                    Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Version : {0}.", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    return false;
                }
            }
            else
            {
                // With several arguments, a "-v" among them prints the version and the run still
                // goes ahead with all arguments, "-v" included.
                foreach (string arg in args)
                {
                    if (String.Equals(arg, VERSION))
                    {
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Version : {0}.", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        return true;
                    }
                }
            }
            
            return true;
        }

        private static void ShowCriticalMessages()
        {
            // Nothing is printed when no critical message was recorded.
            if (CriticalMessages.Count > 0)
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Critical messages encountered during migration:");
                foreach(string message in CriticalMessages)
                {
                    Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, message);
                }
            }
        }

        public static List<string> CriticalMessages
        {
            get
            {
                return _criticalMessages;
            }
            // Assigning a new list drops any messages already gathered.
            set
            {
                _criticalMessages = value;
            }
        }
    }
}
