// Stand-in for the maker's DalnoTro.ClientApiSdk library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace DalnoTro.ClientApiSdk
{
    /// <summary>
    /// A form body whose secret fields are read out of their SecureStrings only while the body is
    /// encoded.
    /// </summary>
    public class FormUrlEncodedContentWithSecureString : ByteArrayContent
    {
        public FormUrlEncodedContentWithSecureString(Dictionary<string, SecureString> secureFields, Dictionary<string, string> plainFields)
            : base(Encode(secureFields, plainFields))
        {
            Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        private static byte[] Encode(Dictionary<string, SecureString> secureFields, Dictionary<string, string> plainFields)
        {
            var fields = (plainFields ?? new Dictionary<string, string>())
                .Concat((secureFields ?? new Dictionary<string, SecureString>()).Select(kv => KeyValuePair.Create(kv.Key, Reveal(kv.Value))));
            return Encoding.UTF8.GetBytes(string.Join("&",
                fields.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty))));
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
