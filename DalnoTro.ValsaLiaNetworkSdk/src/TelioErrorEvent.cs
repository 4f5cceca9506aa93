/*
 * Carries one error reported by the telio library as level, message and code text.
 */
using uniffi.telio;

namespace DalnoTro.ValsaLiaNetworkSdk
{
    internal record TelioErrorEvent(ErrorLevel Level, string Message, string Code);
}
