using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaviVex.CustomValidationLib
{
    /// <summary>
    /// The rules of one view model. With validateOnChange, a rule is checked again each time its
    /// property changes and IsValid reports the last checks; otherwise IsValid checks them all now.
    /// </summary>
    public class ValidationService<T> where T : ValidationBindableBase
    {
        readonly T owner;
        readonly bool validateOnChange;
        readonly Dictionary<RuleCustomRegex, bool> rules = new Dictionary<RuleCustomRegex, bool>();

        public ValidationService(T owner, bool validateOnChange)
        {
            this.owner = owner;
            this.validateOnChange = validateOnChange;
            if (validateOnChange)
            {
                owner.PropertyChanged += (s, e) =>
                {
                    foreach (var rule in rules.Keys.Where(r => r.PropertyName == e.PropertyName).ToList())
                    {
                        rules[rule] = rule.Check(owner);
                    }
                };
            }
        }

        public TRule Add<TRule>(Func<ValidationService<T>, TRule> factory) where TRule : RuleCustomRegex
        {
            var rule = factory(this);
            rules[rule] = rule.Check(owner);
            return rule;
        }

        public bool IsValid => validateOnChange ? rules.Values.All(v => v) : rules.Keys.All(r => r.Check(owner));
    }
}
