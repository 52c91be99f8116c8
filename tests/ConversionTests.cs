/*
 * Runs the converter end to end and checks the XML standard or console output it leaves behind.
 * Each test makes a ConverterRun, which gives it a fresh working folder holding the program, its
 * config and mapping files and the sample ESM export. A test may then edit settings or mapping
 * files, run the program as a separate process, and query the saved standard with XPath built by
 * ConverterRun.Section and ConverterRun.Results. Dispose deletes the folder at the end of each
 * using block, so no state carries between tests. Within one test, every run sees the earlier
 * edits and overwrites "Standard - SamplePolicy.xml".
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    public class ConversionTests
    {
        private static readonly string AccountWin2k8Checks = ConverterRun.Section("Account Integrity", "win2k8", "Non-Template Based Checks") + "/check";

        [Fact]
        public void StringConversionBuildsASectionPerModulePlatformAndCheck()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Convert adds the -e and -s paths of the sample policy and security content, so
                // only the message mode is passed here. It then loads the standard written to the
                // working folder.
                XmlDocument standard = run.Convert("-m", "STRING");

                // Platform sections must appear in exactly this order, win2k8 before linux.
                Assert.Equal(new[] { "win2k8", "linux" }, standard.SelectNodes(ConverterRun.Section("Account Integrity") + "/section/@name").Cast<XmlNode>().Select(n => n.Value));
                // "Guest account" is disabled; "Account database errors" raises no message of the default categories.
                Assert.Equal(new[] { "Password length restrictions", "Disabled accounts" }, standard.SelectNodes(AccountWin2k8Checks + "/@name").Cast<XmlNode>().Select(n => n.Value));

                // SelectSingleNode returns the first check in document order, which is "Password
                // length restrictions".
                XmlElement check = (XmlElement)standard.SelectSingleNode(AccountWin2k8Checks);
                Assert.Equal("Reports passwords that are shorter than the minimum length or never expire.", check.SelectSingleNode("content/description").InnerText);
                XmlElement ratings = (XmlElement)check.SelectSingleNode("ratings");
                // The attribute names are read in a fixed order, because Select passes each one to
                // GetAttribute.
                Assert.Equal(new[] { "Medium", "Medium", "Low", "Single", "Medium", "Network" }, new[] { "confidentiality", "integrity", "availability", "authentication", "accesscomplexity", "accessvector" }.Select(ratings.GetAttribute));
                // Each check carries two target type uids. APlatformMissingFromAMappingFile shows
                // that unmapping the platform in ESMTargetTypesMapping.xml leaves only one.
                Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A01", "7B1D0E44-1C3E-4F6A-8D2B-5E0A9C3F1B01" }, check.SelectNodes("sourcetypes/targettype/@uid").Cast<XmlNode>().Select(n => n.Value));
                // Results formats each Result expression as "field operator value". In STRING mode
                // there is one != comparison on ESM.Message.StringID per message of the check.
                Assert.Equal(new[] { "ESM.Message.StringID != 'ACCT_PWLEN'", "ESM.Message.StringID != 'ACCT_PWNOEXP'" }, ConverterRun.Results(check));
                Assert.Equal(new[] { "Result1", "Result2", "ModuleRan", "NoError" }, check.SelectNodes("algorithm/procedure/expression/@name").Cast<XmlNode>().Select(n => n.Value));
                // The result is True only when every Result, ModuleRan and NoError hold. It is
                // Unknown when the Results and ModuleRan hold but NoError does not, and False
                // otherwise.
                Assert.Equal("IF (([Result1] and [Result2] and [ModuleRan])) THEN ( IF ([NoError]) THEN ([True]) ELSE ([Unknown])) ELSE ([False])", check.SelectSingleNode("algorithm/procedure/predicate").InnerText);
                // The module name is wrapped in brackets and then in single quotes.
                Assert.Equal("'[Account Integrity]'", check.SelectSingleNode("algorithm/procedure/expression[1]/selector/fieldopvalue[@field='ESM.Message.ModuleName']/@value").Value);
                XmlElement query = (XmlElement)check.SelectSingleNode("algorithm/datacollectionquery");
                Assert.Equal("ESM.Message", query.GetAttribute("name"));
                // The data collection query is filtered by the sample policy's name, and it
                // requests 8 fields.
                Assert.Equal("'SamplePolicy'", query.SelectSingleNode("filter/filtertext[@field='ESM.Message.PolicyName']/@value").Value);
                Assert.Equal(8, query.SelectNodes("field").Count);
            }
        }

        [Fact]
        public void NumericConversionTestsTheNumericMessageIDs()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // The mode value "num" is accepted and gives numeric message comparisons, while
                // "TEXT" is refused in InvalidOptionsAndSettingsAreRefused.
                XmlDocument standard = run.Convert("-m", "num");

                // The same two messages as in STRING mode, now compared by ESM.Message.ID.
                Assert.Equal(new[] { "ESM.Message.ID != '5001'", "ESM.Message.ID != '5002'" }, ConverterRun.Results(standard.SelectSingleNode(AccountWin2k8Checks)));
            }
        }

        [Fact]
        public void CategoriesPickTheChecksAndMessagesTheyName()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // "-c 4" selects the category the output names ESMError. Only checks raising
                // messages of that category stay, so win2k8 holds one check.
                XmlDocument standard = run.Convert("-m", "STRING", "-c", "4");

                XmlNodeList checks = standard.SelectNodes(AccountWin2k8Checks);
                Assert.Equal("Account database errors", ((XmlElement)checks.Cast<XmlNode>().Single()).GetAttribute("name"));
                // Message 120 is below 5000 and does not count.
                Assert.Equal(new[] { "ESM.Message.StringID != 'ACCT_DBERR'" }, ConverterRun.Results(checks[0]));
                // The "\n" and two-space indent pin down the layout of the printed category list.
                Assert.Contains("Using list of message categories as\n  ESMError", run.Output);
            }
        }

        [Fact]
        public void SuppressionChecksAndFiltersAreAddedUnlessXsIsGiven()
        {
            using (ConverterRun run = new ConverterRun())
            {
                XmlDocument standard = run.Convert("-m", "STRING");
                // Every platform section gets its own suppression check, whose IsSuppressed?
                // expression reads ESM.Message.IsSuppressed.
                foreach (XmlNode platform in standard.SelectNodes(ConverterRun.Section("Account Integrity") + "/section"))
                {
                    XmlElement isSuppressed = (XmlElement)platform.SelectSingleNode("check[@name='Is any ESM message suppressed?']/algorithm/procedure/expression[@name='IsSuppressed?']/text");
                    Assert.Equal("ESM.Message.IsSuppressed", isSuppressed.GetAttribute("field"));
                }
                // "[1]" takes the first ordinary check, and "//" counts its IsSuppressed filters
                // in every expression below it.
                Assert.Equal(4, standard.SelectNodes(AccountWin2k8Checks + "[1]//fieldopvalue[@field='ESM.Message.IsSuppressed']").Count);

                // The same folder is reused. "-xs" removes both the suppression checks and the
                // filters, while the ordinary checks remain (next asserts).
                standard = run.Convert("-m", "STRING", "-xs");
                Assert.Empty(standard.SelectNodes("//check[@name='Is any ESM message suppressed?'] | //fieldopvalue[@field='ESM.Message.IsSuppressed']").Cast<XmlNode>());
                Assert.NotEmpty(standard.SelectNodes(AccountWin2k8Checks).Cast<XmlNode>());
            }
        }

        [Fact]
        public void OutputGoesToTheFileOrFolderGiven()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // "out" must exist beforehand. With an existing folder, -o writes the default file
                // name inside it, while "mine.xml" is taken as a file name.
                Directory.CreateDirectory(Path.Combine(run.Folder, "out"));

                // The policy's folder, where its templates are, is also found from a path with slashes.
                run.Run("-e", "esm/SamplePolicy.xml", "-s", "esm/security-content.xml", "-m", "STRING", "-o", "mine.xml");
                // The same conversion with backslash paths, written into the folder instead.
                run.Run("-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "STRING", "-o", "out");

                // When -o is given, nothing is written to the default path in the working folder.
                Assert.False(File.Exists(Path.Combine(run.Folder, "Standard - SamplePolicy.xml")));
                Assert.NotEmpty(run.Load("mine.xml").SelectNodes(AccountWin2k8Checks).Cast<XmlNode>());
                // The template based Registry section is present, so the templates beside the
                // policy were found through the slash path.
                Assert.NotNull(run.Load("mine.xml").SelectSingleNode(ConverterRun.Section("Registry", "win2k8", "Template Based Checks")));
                Assert.NotEmpty(run.Load(Path.Combine("out", "Standard - SamplePolicy.xml")).SelectNodes(AccountWin2k8Checks).Cast<XmlNode>());
            }
        }

        [Fact]
        public void AStandardWithoutSectionsIsNotSaved()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // With "nomodule" as the only migratable module, no module section is built.
                run.SetSetting("esmmodules_migration_list", "nomodule");

                run.Run("-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "STRING");

                Assert.Contains("The migrated standard did not contain any sections. Hence skipping creation of empty standard.", run.Output);
                // FileInfo.Length throws when the file is absent, so this asserts that an empty
                // file was left, not a saved standard.
                Assert.Equal(0, new FileInfo(Path.Combine(run.Folder, "Standard - SamplePolicy.xml")).Length);
            }
        }

        /// <summary>
        /// Each row gives the arguments, a comma-separated list of settings to turn off (or null),
        /// and the line the output must contain. A missing -m and the mode "TEXT" give the same
        /// message.
        /// </summary>
        [Theory]
        [InlineData(new[] { "-m", "STRING" }, null, "ESM Policy Xml is not specified.")]
        [InlineData(new[] { "-e", @"esm\Missing.xml", "-m", "STRING" }, null, "Cannot read ESM Policy Xml ")]
        [InlineData(new[] { "-e", @"esm\SamplePolicy.xml", "-m", "STRING" }, null, "Cannot read Security Content Xml ")]
        [InlineData(new[] { "-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml" }, null, "Mandatory option '-m' not specified. See usage.")]
        [InlineData(new[] { "-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "TEXT" }, null, "Mandatory option '-m' not specified. See usage.")]
        [InlineData(new[] { "-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "STRING", "-c", "1,9" }, null, "Invalid message category. See usage.")]
        [InlineData(new[] { "-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "STRING" }, "include_single_asset,include_esm_agent", "At least one of the settings for \"include_single_asset\" and \"include_esm_agent\" flag should be enabled")]
        public void InvalidOptionsAndSettingsAreRefused(string[] arguments, string settingsTurnedOff, string error)
        {
            using (ConverterRun run = new ConverterRun())
            {
                // null becomes an empty string, and RemoveEmptyEntries then yields no settings, so
                // nothing is changed.
                foreach (string setting in (settingsTurnedOff ?? string.Empty).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    run.SetSetting(setting, "false");
                }
                // An earlier standard is planted so the last assert can prove a refused run leaves
                // existing output alone.
                string standard = Path.Combine(run.Folder, "Standard - SamplePolicy.xml");
                File.WriteAllText(standard, "earlier standard");

                run.Run(arguments);

                // The leading "\n" requires the error to begin a line of its own.
                Assert.Contains("\n" + error, run.Output);
                // Without "Starting conversion", the refusal happened before any conversion began.
                Assert.DoesNotContain("Starting conversion", run.Output);
                Assert.Equal("earlier standard", File.ReadAllText(standard));
            }
        }

        [Fact]
        public void AnInvalidCCSTargetTypeEntryNamesItsFile()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Renaming the Target attribute of the linux entry to Platform makes that entry
                // invalid.
                run.Replace("CCSTargetTypesMapping.xml", "Target=\"linux\"", "Platform=\"linux\"");

                run.Run("-e", @"esm\SamplePolicy.xml", "-s", @"esm\security-content.xml", "-m", "STRING");

                Assert.Contains("\nCCSTargetTypesMapping.xml has some invalid entries.", run.Output);
            }
        }

        [Fact]
        public void APlatformMissingFromAMappingFile()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // With linux no longer mapped to a CCS target type, its checks are skipped and
                // only win2k8 stays.
                run.Replace("CCSTargetTypesMapping.xml", "Target=\"linux\"", "Target=\"unmapped\"");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Contains("ESM OS Version 'linux' is not supported. Skipping migration of checks enabled for it.", run.Output);
                Assert.Equal(new[] { "win2k8" }, standard.SelectNodes(ConverterRun.Section("Account Integrity") + "/section/@name").Cast<XmlNode>().Select(n => n.Value));

                // Without its ESM agent target type, the platform's checks keep their CCS target type.
                run.Replace("CCSTargetTypesMapping.xml", "Target=\"unmapped\"", "Target=\"linux\"");
                // Restores the CCS mapping but unmaps linux in ESMTargetTypesMapping.xml instead.
                // The linux check then keeps a single uid instead of two.
                run.Replace("ESMTargetTypesMapping.xml", "ESMOSPlatform=\"linux\"", "ESMOSPlatform=\"unmapped\"");

                standard = run.Convert("-m", "STRING");

                XmlNode check = standard.SelectSingleNode(ConverterRun.Section("Account Integrity", "linux", "Non-Template Based Checks") + "/check");
                Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A03" }, check.SelectNodes("sourcetypes/targettype/@uid").Cast<XmlNode>().Select(n => n.Value));
            }
        }

        [Fact]
        public void ModulesAndPlatformsLeftOutOfTheMigrationListsAreSkipped()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Each migration list holds one entry, so only module acct and OS linux are
                // converted. The patch module and win2k8 are reported as skipped.
                run.SetSetting("esmmodules_migration_list", "acct");
                run.SetSetting("os_migration_list", "linux");

                XmlDocument standard = run.Convert("-m", "STRING");

                // /standard/section/section selects the platform sections, each paired with its
                // parent module's name.
                Assert.Equal(new[] { "Account Integrity/linux" }, standard.SelectNodes("/standard/section/section").Cast<XmlElement>().Select(s => ((XmlElement)s.ParentNode).GetAttribute("name") + "/" + s.GetAttribute("name")));
                Assert.Contains("The module 'patch' is not migratable as specified in the app config file.", run.Output);
                Assert.Contains("The OS 'win2k8' is not migratable as specified in the app config file. Skipping migration of checks for module acct...", run.Output);
            }
        }

        [Fact]
        public void TheRunIsLoggedInTheWorkingFolder()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // The returned standard is ignored; the run is made only for the log it writes.
                run.Convert("-m", "STRING");

                // The log is named after the program and the policy, and is written in the working
                // folder.
                string log = File.ReadAllText(Path.Combine(run.Folder, "ESMPolicyToCCSStandard.SamplePolicy.log"));
                Assert.Contains("Generating CCS section for ESM module 'Account Integrity'.", log);
                Assert.Contains("Saving standard to file ", log);
            }
        }
    }
}
