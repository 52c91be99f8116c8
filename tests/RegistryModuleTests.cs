/*
 * Checks how the keys.rgt registry template becomes template based checks, and how their message
 * ids are found in both modes.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard.Tests
{
    public class RegistryModuleTests
    {
        /// <summary>
        /// One section per template file, below Template Based Checks of win2k8.
        /// </summary>
        private static readonly string RegistryChecks = ConverterRun.Section("Registry", "win2k8", "Template Based Checks", "Windows Server 2008 - keys.rgt") + "/check";

        [Fact]
        public void MandatoryAndForbiddenRegistryKeysBecomeChecks()
        {
            using (ConverterRun run = new ConverterRun())
            {
                // Only mandatory and forbidden keys give checks, in the order asserted below.
                XmlNodeList checks = run.Convert("-m", "STRING").SelectNodes(RegistryChecks);

                // The optional key gives no check.
                Assert.Equal(new[] { @"Does registry key HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Firewall exist?", @"Is forbidden registry key HKEY_CURRENT_USER\Software\RemoteShell absent?" },
                    checks.Cast<XmlElement>().Select(c => c.GetAttribute("name")));
                Assert.Equal("The registry key must exist.", checks[0].SelectSingleNode("content/description").InnerText);
                // The forbidden key's check is rated High for confidentiality.
                Assert.Equal("High", ((XmlElement)checks[1].SelectSingleNode("ratings")).GetAttribute("confidentiality"));
                XmlElement keyName = (XmlElement)checks[0].SelectSingleNode("algorithm/procedure/expression[1]/selector/fieldopvalue[@field='ESM.Message.MessageName']");
                // The key is matched exactly with = against the message name.
                Assert.Equal(@"= 'HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Firewall'", keyName.GetAttribute("operator") + " " + keyName.GetAttribute("value"));
                Assert.Equal(new[] { "ESM.Message.StringID !~ 'REGKEY_NOT_FOUND'" }, ConverterRun.Results(checks[0]));
                Assert.Equal(new[] { "ESM.Message.StringID !~ 'REGKEY_FORBIDDEN'" }, ConverterRun.Results(checks[1]));

                // A message title with an apostrophe is looked up as it is.
                run.Replace(Path.Combine("esm", "security-content.xml"), "title=\"Registry key not found\"", "title=\"Registry key wasn't found\"");

                // The numeric run uses the changed security content, with the apostrophe in the
                // title.
                checks = run.Convert("-m", "NUMERIC").SelectNodes(RegistryChecks);

                // Both checks survive the lookup, with one message id each, 5201 and 5202.
                Assert.Equal(2, checks.Count);
                Assert.Equal(new[] { "ESM.Message.ID != '5201'" }, ConverterRun.Results(checks[0]));
                Assert.Equal(new[] { "ESM.Message.ID != '5202'" }, ConverterRun.Results(checks[1]));
            }
        }
    }
}
