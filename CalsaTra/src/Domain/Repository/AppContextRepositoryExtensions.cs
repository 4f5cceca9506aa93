using System;
using System.Reflection;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Repository;

namespace CalsaTra.Domain.Repository
{
    public static class AppContextRepositoryExtensions
    {
        /// <summary>
        /// Updates the specified property of the provided type. The property selected by <paramref name="propertyExpression"/>
        /// is updated with value provided in <paramref name="newValue"/>. If there was no stored value or the value is different from the current value before update
        /// it returns <see langword="true"/>, otherwise returns <see langword="false"/>.
        /// </summary>
        /// <typeparam name="T">Repository value type.</typeparam>
        /// <typeparam name="TValue">Type of the value in <paramref name="propertyExpression"/>.</typeparam>
        /// <param name="repo"><see cref="IAppContextRepository"/> instance.</param>
        /// <param name="propertyExpression">Expression to access property.</param>
        /// <param name="newValue">New value.</param>
        public static Task<bool> UpsertProperty<T,TValue>(this IAppContextRepository repo,
                                                          System.Linq.Expressions.Expression<Func<T, TValue>> propertyExpression,
                                                          TValue newValue)
        where T : class, new()
        {
            return repo.Modify( (Option<T> oldValue) =>
            {
                // With no stored value, a fresh T from its parameterless constructor is used and
                // then updated.
                var newState = oldValue.IfNull(new T());
                // The expression must be a direct property access such as x => x.Prop. A field
                // access or a method call fails this cast at run time.
                var prop = (PropertyInfo) ((System.Linq.Expressions.MemberExpression)propertyExpression.Body).Member;


                // The result is true when nothing was stored before, or when the stored value
                // differs by Equals. Writing the same value again gives false.
                bool valueUpdated = !(oldValue.HasValue
                                     && Equals((TValue)prop.GetValue(newState), newValue));

                // The value is written even when unchanged, so the state returned to Modify always
                // holds newValue.
                prop.SetValue(newState, newValue);

                return (newState, valueUpdated);
            });
        }

    }
}
