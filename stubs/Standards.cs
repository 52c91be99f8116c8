// Stand-in for the outside assemblies of CCS standards and risk ratings
// (Alvovio.CCS.Business.Standards, .Interface, .Shared and Alvovio.CSM.Risk.Standards): only the
// members the converter calls.
namespace Alvovio.CCS.Business.Standards
{
    public class Reference
    {
        public string Name { get; set; }
        public string URL { get; set; }
    }
}

namespace Alvovio.CCS.Business.Standards.Interface
{
    public enum EvalObjectConnectionMode
    {
        Inline,
        OR
    }
}

namespace Alvovio.CCS.Business.Standards.Shared
{
    public class VersionInfo
    {
        private int _major;
        private int _minor;
        private int _fix;

        public void IncreaseMajorVersion()
        {
            _major++;
        }

        public void IncreaseMinorVersion()
        {
            _minor++;
        }

        public void IncreaseFixVersion()
        {
            _fix++;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", _major, _minor, _fix);
        }
    }
}

namespace Alvovio.CSM.Risk.Standards
{
    public enum CheckCIA
    {
        NoImpact,
        Low,
        Medium,
        High
    }

    public enum Authentication
    {
        None,
        Single,
        Multiple,
        NotRequired
    }

    public enum AccessVector
    {
        None,
        Network,
        Local,
        AdjacentNetwork
    }

    public enum AccessComplexity
    {
        None,
        Low,
        Medium,
        High
    }
}
