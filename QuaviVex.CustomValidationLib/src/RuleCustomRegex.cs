using System.Text.RegularExpressions;

namespace QuaviVex.CustomValidationLib
{
    /// <summary>
    /// Holds when the text of the named property matches the pattern; a null value counts as empty.
    /// </summary>
    public class RuleCustomRegex
    {
        readonly string pattern;

        public string PropertyName { get; }

        public RuleCustomRegex(string propertyName, string pattern)
        {
            PropertyName = propertyName;
            this.pattern = pattern;
        }

        public bool Check(object owner)
        {
            var value = owner.GetType().GetProperty(PropertyName)?.GetValue(owner);
            return Regex.IsMatch(value?.ToString() ?? "", pattern);
        }
    }
}
