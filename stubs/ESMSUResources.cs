// Stand-in for the outside resource assembly that holds the localized names of ESM modules and
// checks (Alvovio.CSM.Resources): codes are looked up in ESMSUResources.resx beside this file.
using System.Resources;

namespace Alvovio.CSM.Resources
{
    public static class ESMSUResources
    {
        private static readonly ResourceManager _resources = new ResourceManager("Alvovio.CSM.Resources.ESMSUResources", typeof(ESMSUResources).Assembly);

        // An unknown code gives null and an empty one "", as the callers expect.
        public static string GetString(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return string.Empty;
            }
            return _resources.GetString(code);
        }
    }
}
