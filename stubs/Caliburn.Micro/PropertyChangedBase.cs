// Stands in for Caliburn.Micro's PropertyChangedBase (Caliburn.Micro 1.x): the base of the view
// models that raise INotifyPropertyChanged. Only the members Netperf.UI calls or overrides.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Raises <see cref="PropertyChanged" /> for the view model's properties.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged" /> on the UI thread (at once when called on it, or
        /// when there is no application).
        /// </summary>
        /// <param name="propertyName">The property; empty for all of them.</param>
        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            var application = Application.Current;
            var dispatcher = application == null ? null : application.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(new Action(() => RaisePropertyChanged(propertyName)));
            else
                RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged" /> for the property the expression reads, e.g.
        /// <c>NotifyOfPropertyChange(() => Name)</c>.
        /// </summary>
        public virtual void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(GetMemberName(property));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged" /> at once, on the calling thread.
        /// </summary>
        public virtual void RaisePropertyChangedEventImmediately(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetMemberName(LambdaExpression expression)
        {
            var body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;

            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must read a property.", "expression");

            return member.Member.Name;
        }
    }
}
