using System;
using System.Collections.Generic;
using System.Globalization;

namespace Quavarel
{
    /// <summary>
    /// A tag that <see cref="TextFormatter"/> replaces: &lt;Identifier properties&gt;text&lt;/Identifier&gt;,
    /// or &lt;Identifier properties/&gt; when self-enclosing.
    /// </summary>
    public interface ITextSymbol : ICloneable
    {
        string Identifier { get; }

        CultureInfo Culture { get; set; }

        Dictionary<string, string> Properties { get; set; }

        bool IsSelfEnclosing { get; }

        string Process(string input);
    }
}
