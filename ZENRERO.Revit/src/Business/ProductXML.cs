using System;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Reads option codes and conditions out of Revit design option names for the product XML
    /// files. A design option is named "&lt;code&gt;[ - description][ [condition]]", e.g.
    /// "B2 - Bonus Room [A1 AND C3]"; Revit adds " (primary)" to the primary option of a set, and
    /// an element's "Design Option" value is "&lt;option set&gt; : &lt;option&gt;".
    /// </summary>
    public static class ProductXML
    {
        private const string PrimarySuffix = "(primary)";

        /// <summary>
        /// The option code of a design option name, e.g. "B2 - Bonus Room (primary)" gives "B2".
        /// </summary>
        /// <param name="name">The design option's own name.</param>
        /// <param name="removePrimary">Drop Revit's "(primary)" marker first.</param>
        public static string getOptionCodeBasic(string name, bool removePrimary)
        {
            string option = StripCondition(Prepare(name, removePrimary));
            int dash = option.IndexOf(" - ", StringComparison.Ordinal);
            if (dash >= 0)
            {
                option = option.Substring(0, dash);
            }
            return option.Trim();
        }

        /// <summary>
        /// The option code of an element's design option, e.g. "Bonus : B2 [A1] (primary)" gives
        /// "B2".
        /// </summary>
        /// <param name="optionName">"&lt;option set&gt; : &lt;option&gt;", or an option name alone.</param>
        /// <param name="removePrimary">Drop Revit's "(primary)" marker first.</param>
        public static string getOptionCode(string optionName, bool removePrimary)
        {
            return getOptionCodeBasic(OptionPart(optionName), removePrimary);
        }

        /// <summary>
        /// The condition of an element's design option, the text in square brackets, e.g.
        /// "Bonus : B2 [A1 AND C3]" gives "A1 AND C3"; "" when the name has none.
        /// </summary>
        /// <param name="optionName">"&lt;option set&gt; : &lt;option&gt;", or an option name alone.</param>
        /// <param name="removePrimary">Drop Revit's "(primary)" marker first.</param>
        public static string getOptionCondition(string optionName, bool removePrimary)
        {
            string option = Prepare(OptionPart(optionName), removePrimary);
            int open = option.IndexOf('[');
            int close = option.LastIndexOf(']');
            if (open < 0 || close < open)
            {
                return "";
            }
            return option.Substring(open + 1, close - open - 1).Trim();
        }

        /// <summary>
        /// The text after the last " : " separator (the option), or the whole name.
        /// </summary>
        private static string OptionPart(string optionName)
        {
            string name = optionName ?? "";
            int colon = name.LastIndexOf(':');
            return colon >= 0 ? name.Substring(colon + 1) : name;
        }

        private static string Prepare(string name, bool removePrimary)
        {
            string option = name ?? "";
            if (removePrimary)
            {
                int primary = option.IndexOf(PrimarySuffix, StringComparison.OrdinalIgnoreCase);
                if (primary >= 0)
                {
                    option = option.Remove(primary, PrimarySuffix.Length);
                }
            }
            return option.Trim();
        }

        private static string StripCondition(string option)
        {
            int open = option.IndexOf('[');
            return open >= 0 ? option.Substring(0, open) : option;
        }
    }
}
