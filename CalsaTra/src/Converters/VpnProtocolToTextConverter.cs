/*
 * Maps a VpnTechnology value to its localized display name for a WPF binding. It first checks that
 * the target accepts a string and that the value is a VpnTechnology. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalsaTra.Domain2.Vpn.Models;

namespace CalsaTra.Converters
{
    public class VpnProtocolToTextConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!targetType.IsAssignableFrom(typeof(string)))
            {
                throw new ApplicationException(string.Format("{0} targetType NOT 'string', but {1}!", nameof(VpnProtocolToTextConverter), targetType));
            }
            
            // Null also fails this type pattern, so a missing value throws instead of producing
            // text.
            if (!(value is VpnTechnology))
            {
                throw new ApplicationException(string.Format("{0} got NOT a 'VpnTechnology', but {1}!", nameof(VpnProtocolToTextConverter), value));
            }
            var vpnTechnology = (VpnTechnology)value;
            
            string text;
            
            switch (vpnTechnology)
            {
                case VpnTechnology.OpenUdp:
                    text = CalsaTra.Resources.Texts.VpnProtocolOpenVpnUdp;
                    break;
                case VpnTechnology.OpenTcp:
                    text = CalsaTra.Resources.Texts.VpnProtocolOpenVpnTcp;
                    break;
                case VpnTechnology.ValsaLia:
                    text = CalsaTra.Resources.Texts.VpnProtocolValsaLia;
                    break;
                // Any member without its own case, including a number cast to the enum outside its
                // declared values, gives an empty string rather than an exception.
                default:
                    text = string.Empty;
                    break;
            }

            return text;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
