/*
 * Turns a forceable setting event into its type name plus JSON text, and turns it back only when
 * the requested type matches that name.
 */
using System;
using System.Text.Json;

namespace CalsaTra.ServiceContracts.Settings
{
    public class ForceableSettingWrapper
    {
        public string FullTypeName { get; set; }
        public string SerializedValue { get; set; }

        public static ForceableSettingWrapper Wrap<T>(T source) where T : class, IForceableSettingChangedEvent => 
            new ForceableSettingWrapper
            {
                // This is the runtime type, so a derived instance records its own name rather than
                // the name of T.
                FullTypeName = source.GetType().FullName,
                SerializedValue = JsonSerializer.Serialize(source)
            };

        public static T Unwrap<T>(ForceableSettingWrapper wrapped) where T : class, IForceableSettingChangedEvent
        {
            var targetType = typeof(T).FullName;
            // The full names must match exactly, so unwrapping as a base type or interface throws.
            if (targetType != wrapped.FullTypeName)
                throw new InvalidOperationException($"Trying to deserialize to {typeof(T)}, while expected to {wrapped.FullTypeName}.");

            return JsonSerializer.Deserialize<T>(wrapped.SerializedValue);
        }
    }
}
