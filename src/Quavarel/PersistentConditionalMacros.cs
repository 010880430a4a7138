using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// Conditional macros that hold for every localized text (&lt;if MACRO&gt;...&lt;/if&gt;), besides the ones a call passes.
    /// </summary>
    public static class PersistentConditionalMacros
    {
        private static readonly HashSet<string> macros = new HashSet<string>();

        public static HashSet<string> Macros
        {
            get { return macros; }
        }

        public static void Add(string macro)
        {
            if (!string.IsNullOrEmpty(macro))
            {
                macros.Add(macro);
            }
        }
    }
}
