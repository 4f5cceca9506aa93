/*
 * Lets System.Text.Json handle each constructed Option type by building a matching
 * OptionJsonConverter on demand.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using DalnoTro.Utils;

namespace CalsaTra.Common.Infra.Serialization.Json.Converters
{
    /// <summary>
    /// Creates an <see cref="OptionJsonConverter{T}"/> for every Option&lt;T&gt;.
    /// </summary>
    public class OptionJsonConverterFactory : JsonConverterFactory
    {
        /// <summary>
        /// Matches only generic types whose definition is Option&lt;&gt;.
        /// </summary>
        public override bool CanConvert(Type typeToConvert) =>
            typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(Option<>);

        /// <summary>
        /// Takes the single type argument, so Option&lt;IPAddress&gt; gets an
        /// OptionJsonConverter&lt;IPAddress&gt;, and creates it through its parameterless
        /// constructor by reflection; the options are not passed on.
        /// </summary>
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            (JsonConverter)Activator.CreateInstance(typeof(OptionJsonConverter<>).MakeGenericType(typeToConvert.GenericTypeArguments[0]));
    }
}
