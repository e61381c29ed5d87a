// Stand-in for the ReactiveUI.Validation package (not served here): ReactiveValidationObject, its
// ValidationContext and the ValidationRule extension, with only the members VoiceHotKey calls.
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Contexts
{
    public sealed class ValidationContext
    {
        private readonly List<Rule> _rules = new();

        internal sealed record Rule(string Property, Func<bool> IsValid, string Message)
        {
            public bool Valid { get; set; } = true;
        }

        /// <summary>The cached results of every rule, as they were last evaluated.</summary>
        public bool IsValid
        {
            get
            {
                lock (_rules)
                {
                    return _rules.All(r => r.Valid);
                }
            }
        }

        internal void Add(Rule rule)
        {
            lock (_rules)
            {
                _rules.Add(rule);
            }
        }

        internal void Remove(Rule rule)
        {
            lock (_rules)
            {
                _rules.Remove(rule);
            }
        }

        internal Rule[] For(string? property)
        {
            lock (_rules)
            {
                return _rules.Where(r => string.IsNullOrEmpty(property) || r.Property == property).ToArray();
            }
        }
    }
}

namespace ReactiveUI.Validation.Helpers
{
    public abstract class ReactiveValidationObject : ReactiveObject, INotifyDataErrorInfo, IDisposable
    {
        protected ReactiveValidationObject()
        {
            PropertyChanged += (_, e) => Evaluate(e.PropertyName);
        }

        public ValidationContext ValidationContext { get; } = new();

        public bool HasErrors => !ValidationContext.IsValid;

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public IEnumerable GetErrors(string? propertyName) =>
            ValidationContext.For(propertyName).Where(r => !r.Valid).Select(r => r.Message).ToArray();

        internal void Evaluate(string? propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }
            foreach (var rule in ValidationContext.For(propertyName))
            {
                var valid = rule.IsValid();
                if (valid != rule.Valid)
                {
                    rule.Valid = valid;
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(rule.Property));
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace ReactiveUI.Validation.Extensions
{
    using ReactiveUI.Validation.Helpers;

    public static class ValidationRuleExtensions
    {
        /// <summary>A rule on one property, evaluated now and whenever that property changes.</summary>
        public static IDisposable ValidationRule<TViewModel, TProp>(this TViewModel viewModel,
            Expression<Func<TViewModel, TProp>> property, Func<TProp, bool> isValid, string message)
            where TViewModel : ReactiveValidationObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var getter = property.Compile();
            var rule = new ValidationContext.Rule(name, () => isValid(getter(viewModel)), message);
            viewModel.ValidationContext.Add(rule);
            rule.Valid = rule.IsValid();
            return System.Reactive.Disposables.Disposable.Create(() => viewModel.ValidationContext.Remove(rule));
        }
    }
}
