/*
 * Checks how patch templates in the sample export become template based checks under OS Patches,
 * and which settings or policy options change or remove them. Win2k8PatchChecks selects the checks
 * built from winpatch.p2k8, and PatchSelector reads how each check picks its patch. Each test
 * edits a template, the policy, a mapping file or a setting, then converts and inspects the
 * standard or the output.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    public class PatchModuleTests
    {
        /// <summary>
        /// Template sections sit one level deeper than the others, with one section per template
        /// file, named after the OS and the file.
        /// </summary>
        private static readonly string Win2k8PatchChecks = ConverterRun.Section("OS Patches", "win2k8", "Template Based Checks", "Windows Server 2008 - winpatch.p2k8") + "/check";

        /// <summary>
        /// Returns operator and value of the MessageName selector in the first expression, for
        /// example "% 'KB4012212'" for a mandatory patch or "= 'KB3170455'" for an optional one.
        /// </summary>
        private static string PatchSelector(XmlNode check)
        {
            XmlElement name = (XmlElement)check.SelectSingleNode("algorithm/procedure/expression[1]/selector/fieldopvalue[@field='ESM.Message.MessageName']");
            return name.GetAttribute("operator") + " " + name.GetAttribute("value");
        }

        [Fact]
        public void PatchTemplateItemsBecomeChecks()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // A quote right after an unquoted word starts the next word.
                run.Replace(Path.Combine("esm", "template", "winpatch.p2k8"), "\"Print spooler update\" \"2\" \"O\"", "\"Print spooler update\" 2\"O\"");

                // The edited template line must still give the Print spooler check, the second one
                // in the list below.
                XmlNodeList checks = run.Convert("-m", "STRING").SelectNodes(Win2k8PatchChecks);

                // There is one check per template item: mandatory and optional patches ask
                // "installed?", and forbidden ones ask "absent?".
                Assert.Equal(new[] { "Is mandatory patch KB4012212 (Security update for the SMB server) installed?", "Is optional patch KB3170455 (Print spooler update) installed?", "Is optional patch KB3023266 (Kernel update) installed?", "Is forbidden patch KB0000001 (Withdrawn hotfix) absent?" },
                    checks.Cast<XmlElement>().Select(c => c.GetAttribute("name")));
                // The mandatory check's description ends in " - x64", while the optional one has
                // no suffix.
                Assert.Equal("The mandatory patch must be installed. - x64", checks[0].SelectSingleNode("content/description").InnerText);
                Assert.Equal("The optional patch should be installed.", checks[1].SelectSingleNode("content/description").InnerText);
                // Mandatory patches are selected with %, optional ones with =.
                Assert.Equal("% 'KB4012212'", PatchSelector(checks[0]));
                Assert.Equal("= 'KB3170455'", PatchSelector(checks[1]));
                // In STRING mode each patch check has a single !~ comparison on the string id.
                Assert.Equal(new[] { "ESM.Message.StringID !~ 'PATCHNOTINS'" }, ConverterRun.Results(checks[0]));
                Assert.Equal(new[] { "ESM.Message.StringID !~ 'FORBIDDEN_PATCH'" }, ConverterRun.Results(checks[3]));

                // Converting again in NUMERIC mode overwrites the standard in the same folder.
                checks = run.Convert("-m", "NUMERIC").SelectNodes(Win2k8PatchChecks);

                // Each numeric check lists four message ids in descending order, 5104 down to 5101
                // and 5108 down to 5105.
                Assert.Equal(new[] { "5104", "5103", "5102", "5101" }.Select(id => "ESM.Message.ID != '" + id + "'"), ConverterRun.Results(checks[0]));
                Assert.Equal(new[] { "5108", "5107", "5106", "5105" }.Select(id => "ESM.Message.ID != '" + id + "'"), ConverterRun.Results(checks[3]));
            }
        }

        [Fact]
        public void AnEnabledDisablingCheckSkipsThePatchTemplates()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Enables the policy option with command letter x, which the output reports as the
                // check for disabling the OS patch module.
                run.Replace(Path.Combine("esm", "SamplePolicy.xml"), "<option command-letter=\"x\" state=\"Disabled\"", "<option command-letter=\"x\" state=\"Enabled\"");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Contains("Check for disabling OS patch module is enabled, hence skipping migration for the module", run.Output);
                // The whole OS Patches module is missing, while other modules such as Registry are
                // still built.
                Assert.Null(standard.SelectSingleNode(ConverterRun.Section("OS Patches")));
                Assert.NotNull(standard.SelectSingleNode(ConverterRun.Section("Registry")));
            }
        }

        [Fact]
        public void OneSectionForAllWindowsPatchesHoldsEachPatchOnce()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Merges every Windows platform's patch checks into one section.
                run.SetSetting("one_section_for_all_windows_patches", "true");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Equal(new[] { "All Windows - Patches" }, standard.SelectNodes(ConverterRun.Section("OS Patches") + "/section/@name").Cast<XmlNode>().Select(n => n.Value));
                XmlNodeList checks = standard.SelectNodes(ConverterRun.Section("OS Patches", "All Windows - Patches", "Template Based Checks") + "/check");
                // Split(' ')[3] picks the patch id. In "Is mandatory patch KB4012212 (...)
                // installed?", word 0 is "Is", 1 "mandatory", 2 "patch" and 3 the id. Five
                // distinct ids mean no patch is repeated.
                Assert.Equal(new[] { "KB4012212", "KB3170455", "KB3023266", "KB0000001", "KB3192392" }, checks.Cast<XmlElement>().Select(c => c.GetAttribute("name").Split(' ')[3]));
                // Every merged check carries the same pair of target type uids.
                Assert.All(checks.Cast<XmlNode>(), c => Assert.Equal(new[] { "3F2A6C1E-52A4-4C0B-9C55-0B6C1D2E8A04", "7B1D0E44-1C3E-4F6A-8D2B-5E0A9C3F1B04" }, c.SelectNodes("sourcetypes/targettype/@uid").Cast<XmlNode>().Select(n => n.Value)));
                // The merged section still gets its own suppression check.
                Assert.NotNull(standard.SelectSingleNode(ConverterRun.Section("OS Patches", "All Windows - Patches") + "/check[@name='Is any ESM message suppressed?']"));
            }
        }

        [Fact]
        public void ATemplateOSWithoutCCSTargetTypeIsSkippedAndReported()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Unmapping Windows Server 2012 drops its platform section, and the remaining
                // patch checks are still built.
                run.Replace("CCSTargetTypesMapping.xml", "Target=\"Windows Server 2012\"", "Target=\"Unmapped\"");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Null(standard.SelectSingleNode(ConverterRun.Section("OS Patches", "win2k12")));
                Assert.NotEmpty(standard.SelectNodes(Win2k8PatchChecks).Cast<XmlNode>());
                // CriticalMessages starts at the heading of the critical messages, so this message
                // must appear under that heading.
                Assert.Contains("Migration of checks based on template with extension 'p2k12' were skipped because 'CCSTargetTypesMapping.xml' does not contain CCS targetype for OS version 'Windows Server 2012'", run.CriticalMessages);
            }
        }

        [Fact]
        public void WithoutTemplateMigrationThePatchChecksAreOrdinaryChecks()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // With template migration off, patch checks are built as ordinary checks, and no
                // Template Based Checks section exists.
                run.SetSetting("esm_template_based_migration", "false");

                XmlDocument standard = run.Convert("-m", "STRING");

                Assert.Contains("The option to create template based checks has been disabled.", run.Output);
                Assert.Null(standard.SelectSingleNode("//section[@name='Template Based Checks']"));
                XmlNode check = standard.SelectSingleNode(ConverterRun.Section("OS Patches", "win2k8", "Non-Template Based Checks") + "/check[@name='Mandatory patches']");
                // The Mandatory patches check then holds 8 Result expressions.
                Assert.Equal(8, ConverterRun.Results(check).Length);
            }
        }
    }
}
