using System;
using Alvovio.CCS.Business.Standards;
using System.Linq;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    class StringManipulator
    {
        public static bool ContainsWildcard(string expression)
        {
            // Only '*' and '?' count as wildcards.
            return expression.Contains('*') || expression.Contains('?');
        }

        public static string TransformWildcardExpression(string expression)
        {
            string localExpression = expression;
            if (ContainsWildcard(expression))
            {
                // Brackets, percent signs and underscores are bracketed first, brackets before the
                // others, because '*' and '?' become '%' and '_' next. Doing it the other way round
                // would escape the translated wildcards too. For example "a_*?" becomes "a[_]%_".
                // Without a wildcard the string is returned unchanged.
                localExpression = localExpression.Replace("[", "[[]");
                localExpression = localExpression.Replace("%", "[%]");
                localExpression = localExpression.Replace("_", "[_]");
                localExpression = localExpression.Replace('*', '%');
                localExpression = localExpression.Replace('?', '_');
            }
            return localExpression;
        }

    }
}
