/*
 * Sets one property of the stored per-user model T through Modify, starting from a new T when
 * nothing is stored.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Repository
{
    public static class UserSettingsAndCacheRepositoryExtensions
    {
        public static Task<bool> UpsertProperty<T, TValue>(
            this IUserSettingsAndCacheRepository repo,
            Expression<Func<T, TValue>> propertyExpression,
            TValue? newValue) where T : class, new()
            => repo.Modify<T>(oldValue =>
            {
                var model = oldValue.IfNull(new T());
                // Expects a plain property access such as s => s.Name; any other expression body
                // makes these casts throw.
                var propertyInfo = (System.Reflection.PropertyInfo) ((MemberExpression) propertyExpression.Body).Member;

                // Reports an update when nothing was stored or the value differs. For example,
                // stored 5 and new 5 give false, though the value is still written.
                var updated = !oldValue.HasValue || !Equals((TValue?) propertyInfo.GetValue(model), newValue);

                propertyInfo.SetValue(model, newValue);

                return (model, updated);
            });
    }
}
