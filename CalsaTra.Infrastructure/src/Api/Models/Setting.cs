/*
 * Loosely typed setting: identifier, type name as text and an untyped value. ToString prints all
 * three, and a null Value shows as empty quotes.
 */
namespace CalsaTra.Infrastructure.Api.Models
{
    internal class Setting
    {
        public string Identifier { get; set; }
        public string Type { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return $"Setting: Identifier = '{Identifier}'; Type = '{Type}'; Value = '{Value}'";
        }
    }
}
