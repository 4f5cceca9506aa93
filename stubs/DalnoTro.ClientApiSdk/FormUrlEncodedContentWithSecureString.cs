// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security;

namespace DalnoTro.ClientApiSdk
{
    /// <summary>
    /// A form body whose secret fields are read out of their SecureStrings only while the body is
    /// encoded.
    /// </summary>
    public class FormUrlEncodedContentWithSecureString : FormUrlEncodedContent
    {
        public FormUrlEncodedContentWithSecureString(Dictionary<string, SecureString> secureFields, Dictionary<string, string> plainFields)
            : base((plainFields ?? new Dictionary<string, string>())
                .Concat((secureFields ?? new Dictionary<string, SecureString>()).Select(kv => KeyValuePair.Create(kv.Key, Reveal(kv.Value)))))
        {
        }

        private static string Reveal(SecureString value)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
