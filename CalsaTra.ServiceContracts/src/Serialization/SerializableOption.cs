using DalnoTro.Utils;

namespace CalsaTra.ServiceContracts.Serialization
{
    /// <summary>
    /// <see cref="Option{T}"/> as a plain serializable value: public get/set and a default
    /// constructor. The default value is None.
    /// </summary>
    public struct SerializableOption<T>
    {
        public bool HasValue { get; set; }
        public T Value { get; set; }

        public static SerializableOption<T> None => default;

        public static implicit operator SerializableOption<T>(Option<T> option) =>
            option.HasValue ? new SerializableOption<T> { HasValue = true, Value = option.Value } : None;
    }

    /// <summary>
    /// Converts between <see cref="Option{T}"/> and <see cref="SerializableOption{T}"/>.
    /// </summary>
    public static class SerializableOptionExtensions
    {
        public static Option<T> ConvertToOption<T>(this SerializableOption<T> option) =>
            option.HasValue ? Option<T>.Some(option.Value) : Option<T>.None;

        public static SerializableOption<T> ToSerializableOption<T>(this T value) => Option<T>.Some(value);
    }
}
