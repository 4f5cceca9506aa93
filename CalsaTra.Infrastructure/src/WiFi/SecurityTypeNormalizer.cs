/*
 * Maps a connection's 802.11 authentication and cipher algorithms to the app's WiFiSecurityType,
 * giving Undefined for any combination it does not recognize.
 */
using CalsaTra.Domain.Api.Models;
using SimpleWifi.Win32.Interop;

namespace CalsaTra.Infrastructure.WiFi
{
    public static class SecurityTypeNormalizer
    {
        /// <summary>
        /// These authentication values are matched by number alongside the Dot11AuthAlgorithm
        /// members, and the switch compares integers so that both kinds can appear as cases.
        /// </summary>
        private const int Wpa3EnterpriseOrEnterprise192 = 8;
        private const int Wpa3Sae = 9;
        private const int Owe = 10;
        private const int Wpa3Enterprise = 11;

        public static WiFiSecurityType Normalize(
            Dot11AuthAlgorithm authAlgorithm,
            Dot11CipherAlgorithm cipherAlgorithm)
        {
            WiFiSecurityType securityType;
            switch ((int)authAlgorithm)
            {
                case (int)Dot11AuthAlgorithm.IEEE80211_Open:
                    // Open authentication counts as no security only when no cipher is used, and
                    // open with any cipher becomes Undefined.
                    securityType = cipherAlgorithm == Dot11CipherAlgorithm.None
                        ? WiFiSecurityType.None
                        : WiFiSecurityType.Undefined;
                    break;

                case (int)Dot11AuthAlgorithm.RSNA_PSK:
                case Wpa3Sae:
                    securityType = WiFiSecurityType.WpaOrPsk;
                    break;

                case (int)Dot11AuthAlgorithm.RSNA:
                    securityType = WiFiSecurityType.WpaOrEnterprise;
                    break;

                case Wpa3EnterpriseOrEnterprise192:
                case Wpa3Enterprise:
                    securityType = WiFiSecurityType.Wpa3Enterprise;
                    break;

                // Owe is listed but yields Undefined, the same as any unknown value.
                case Owe:
                default:
                    securityType = WiFiSecurityType.Undefined;
                    break;
            }

            return securityType;
        }
    }
}
