/*
 * Runs the input field's text through a TextFormatter with number, conditional, uppercase and
 * lowercase symbols registered, and writes the result to the output field. Translate does nothing
 * unless both fields are assigned.
 */
using Quavarel;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    public class LocalizationTest : KoBaseMonoBehaviour
    {
        public InputField input = null;
        public InputField output = null;

        public void Translate()
        {
            if (input && output)
            {
                // Fixed sample values that the number symbol can look up by name; third is the
                // double nearest one third.
                var numbers = new Dictionary<string, double>
                {
                    { "pi", 3.14159 },
                    { "half", 0.5 },
                    { "third", 1.0/3.0 }
                };

                TextFormatter formatter = new TextFormatter();
                formatter.RegisterSymbol(new NumberSymbol() { numbers = numbers });
                // The conditional symbol is given an empty macro set.
                formatter.RegisterSymbol(new ConditionalSymbol() { macros = new HashSet<string>() });
                formatter.RegisterSymbol(new UppercaseSymbol());
                formatter.RegisterSymbol(new LowercaseSymbol());

                output.text = formatter.Format(input.text);
            }
        }
    }
}
