/*
 * xUnit tests for the migration of application modules. Each test builds a ConverterRun, changes a
 * setting or edits a sample input file by text replacement, converts, and queries the resulting
 * standard XML with XPath. They cover merging the single-asset check across platforms, mapping
 * files that carry an XML declaration or namespace, per-platform ESM agent sections, the custom
 * DB2 target type, and the forced STRING expression for application modules. They also cover
 * skipping an asset target that has no CCS target type. The run is disposed at the end of each
 * test.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    public class ApplicationModuleTests
    {
        /// <summary>
        /// Matches the top-level DB2 section; also the prefix for queries on nested sections and
        /// checks.
        /// </summary>
        private const string DB2Sections = "/standard/section[@name='DB2 Account Integrity']";
        /// <summary>
        /// Path to the checks of the single-asset section, which the tests expect to hold exactly
        /// one check.
        /// </summary>
        private static readonly string SingleAssetCheck = ConverterRun.Section("DB2 Account Integrity", "Non-Template Based Checks") + "/check";

        /// <summary>
        /// Returns the given attribute of each source target type of the check, in document order.
        /// </summary>
        private static string[] SourceTypes(XmlNode check, string attribute)
        {
            return check.SelectNodes("sourcetypes/targettype/@" + attribute).Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        [Fact]
        public void SingleAssetSectionMergesTheCheckOfAllPlatforms()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // With agent sections off, only the single-asset branch is produced.
                run.SetSetting("include_esm_agent", "false");
                // On win2k8 the check's title differs only in case, and it is still the same check.
                run.Replace(Path.Combine("esm", "security-content.xml"), "plat=\"win2k8\" name_code=\"MOD_DB2ACCT\">\n      <check letter=\"p\" title_code=\"CHK_DB2_P\" title=\"DB2 password policy\"",
                    "plat=\"win2k8\" name_code=\"MOD_DB2ACCT\">\n      <check letter=\"p\" title_code=\"CHK_DB2_P_WIN\" title=\"DB2 Password Policy\"");

                // "-m STRING" selects the string-ID message expressions.
                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Equal(1, standard.SelectNodes(DB2Sections).Count);
                XmlNode check = standard.SelectNodes(SingleAssetCheck).Cast<XmlNode>().Single();
                // The merged check carries three StringID conditions in this order, one more than
                // the linux agent check in ESMAgentSectionsFollowThePlatforms.
                Assert.Equal(new[] { "ESM.Message.StringID != 'DB2_PWLEN'", "ESM.Message.StringID != 'DB2_PWEXP'", "ESM.Message.StringID != 'DB2_LOCKOUT'" }, ConverterRun.Results(check));
                Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A07" }, SourceTypes(check, "uid"));
                // The suppressed-message check is still added to the DB2 section.
                Assert.NotNull(standard.SelectSingleNode(DB2Sections + "/check[@name='Is any ESM message suppressed?']"));
            }
        }

        [Fact]
        public void MappingFilesMayHaveADeclarationAndANamespace()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // The declaration is put in front of the first "<!--", so each of these files must
                // contain a comment.
                foreach (string file in new[] { "AppModule.xml", "CCSTargetTypesMapping.xml", "ESMTargetTypesMapping.xml" })
                {
                    run.Replace(file, "<!--", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<!--");
                }
                // A default namespace on the root must not stop the application modules from being
                // found.
                run.Replace("AppModule.xml", "<AppModules>", "<AppModules xmlns=\"urn:sample\">");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A07" }, SourceTypes(standard.SelectSingleNode(SingleAssetCheck), "uid"));
                // The operating-system module's mapping is read too: its check carries two target
                // types.
                Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A01", "7B1D0E44-1C3E-4F6A-8D2B-5E0A9C3F1B01" }, SourceTypes(standard.SelectSingleNode(ConverterRun.Section("Account Integrity", "win2k8", "Non-Template Based Checks") + "/check"), "uid"));
            }
        }

        [Fact]
        public void ESMAgentSectionsFollowThePlatforms()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // With the single-asset section off, one nested section per platform is expected.
                run.SetSetting("include_single_asset", "false");

                XmlDocument standard = run.Convert("-m", "STRING");

                // The platform sections appear as linux and then win2k8.
                Assert.Equal(new[] { "linux", "win2k8" }, standard.SelectNodes(DB2Sections + "/section/@name").Cast<XmlNode>().Select(n => n.Value));
                XmlNode check = standard.SelectSingleNode(ConverterRun.Section("DB2 Account Integrity", "linux", "Non-Template Based Checks") + "/check");
                Assert.Equal(new[] { "7B1D0E44-1C3E-4F6A-8D2B-5E0A9C3F1B03" }, SourceTypes(check, "uid"));
                Assert.Equal(new[] { "ESM.Message.StringID != 'DB2_PWLEN'", "ESM.Message.StringID != 'DB2_PWEXP'" }, ConverterRun.Results(check));
            }
        }

        [Fact]
        public void CustomDB2BindsTheChecksToTheCustomTargetType()
        {
            using (ConverterRun run = new ConverterRun())
            {
                run.SetSetting("is_custom_DB2", "true");

                XmlDocument standard = run.Convert("-m", "STRING");

                XmlNode check = standard.SelectSingleNode(SingleAssetCheck);
                // The check's source type and the standard's target type entry are compared with
                // their own names; the uid is the same in both.
                Assert.Equal(new[] { "DB2 Database-Custom" }, SourceTypes(check, "name"));
                Assert.Equal(new[] { "950E7094-2628-4E34-853A-2887F7B80FCD" }, SourceTypes(check, "uid"));
                XmlElement custom = (XmlElement)standard.SelectSingleNode("/standard/targettypes/targettype");
                // The three attributes of the custom target type, read in uid, name, entity order.
                Assert.Equal(new[] { "950E7094-2628-4E34-853A-2887F7B80FCD", "DB2 Databases-Custom", "DB2.DATABASE" }, new[] { "uid", "name", "entity" }.Select(custom.GetAttribute));
            }
        }

        [Fact]
        public void NumericExpressionsKeepStringIDsForApplicationModules()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // NUMERIC is requested, yet DB2 checks must still use StringID, while the
                // operating-system check uses numeric IDs.
                XmlDocument standard = run.Convert("-m", "NUMERIC");

                Assert.Contains("The ESM policy contains at least one application module, message expression type 'STRING' will be used to migrate application module checks", run.Output);
                Assert.Contains("message expression type 'STRING' has been used to migrate application module checks", run.CriticalMessages);
                Assert.All(standard.SelectNodes(DB2Sections + "//check[@name='DB2 password policy']").Cast<XmlNode>(), c => Assert.StartsWith("ESM.Message.StringID != ", ConverterRun.Results(c)[0]));
                Assert.StartsWith("ESM.Message.ID != ", ConverterRun.Results(standard.SelectSingleNode(ConverterRun.Section("Account Integrity", "linux", "Non-Template Based Checks") + "/check"))[0]);
            }
        }

        [Fact]
        public void AnAssetTargetWithoutCCSTargetTypeIsSkippedAndReported()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // The DB2 asset target no longer matches any CCS target type.
                run.Replace("CCSTargetTypesMapping.xml", "Target=\"DB2 Database\"", "Target=\"Unmapped\"");

                XmlDocument standard = run.Convert("-m", "STRING");

                // The console line says "Skipping" and the critical message says "Skipped"; both
                // texts are checked exactly.
                Assert.Contains("ESM application module 'DB2 Account Integrity' is not supported. Skipping migration of checks enabled for it.", run.Output);
                Assert.Contains("ESM application module 'DB2 Account Integrity' is not supported. Skipped migration of checks enabled for it.", run.CriticalMessages);
                Assert.Null(standard.SelectSingleNode(SingleAssetCheck));
                // Only the single-asset check disappears; the platform sections of the DB2 module
                // remain.
                Assert.Equal(new[] { "linux", "win2k8" }, standard.SelectNodes(DB2Sections + "/section/@name").Cast<XmlNode>().Select(n => n.Value));
            }
        }
    }
}
