using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.OsNotifications
{
    public class IconFromPathForOsNotifications : IIconFromPath
    {
        /// <summary>
        /// Pack URI of the icon used when none is given or a requested one cannot be read; it must
        /// exist, or the rethrow below surfaces.
        /// </summary>
        private const string FallbackIconRelativePath = "/CalsaTra;component/Styles/LogoIcons/app-window.ico";

        private readonly ILog _log;
        /// <summary>
        /// Icons are kept for the process lifetime and never disposed; one entry per distinct path.
        /// </summary>
        private readonly Dictionary<string, Icon> _balloonIconsCache = new();

        public IconFromPathForOsNotifications(ILog log)
        {
            _log = log;
        }

        public Icon GetLargeIcon(string iconRelativePath)
        {
            iconRelativePath ??= FallbackIconRelativePath;
            if (_balloonIconsCache.ContainsKey(iconRelativePath) == false)
            {
                // Not thread-safe: concurrent callers on a new path can both build an icon.
                return _balloonIconsCache[iconRelativePath] = GenerateAppropriateSizeBalloonIcon(iconRelativePath);
            }

            return _balloonIconsCache[iconRelativePath];
        }

        // Platform recommends using 16x16 32bits nonscaled picture for Taskbar icons and 48x48 or 32x32 32bits for balloons
        //Inspected here - https://docs.microsoft.com/en-us/windows/win32/shell/notifyiconversion
        //Feedback of users and how other applications (ex Outlook) draws 48x48 balloons icons - use 256x256 icon for balloons
        private Icon GenerateAppropriateSizeBalloonIcon(string iconRelativePath)
        {
            try
            {
                using (Stream stream = Application.GetResourceStream(new Uri(iconRelativePath, UriKind.Relative)).Stream)
                {
                    // Asks for the 256x256 frame; the Icon class picks the closest size in the
                    // file, so smaller sources still load.
                    return new Icon(stream, 256, 256);
                }
            }
            catch (IOException e)
            {
                _log.Error(exception: e);

                // Fallback icon. Make sure it exists
                if (iconRelativePath != FallbackIconRelativePath)
                {
                    // The failed path is cached under the fallback icon, so a later fix to the
                    // resource is not seen until restart.
                    return GetLargeIcon(FallbackIconRelativePath);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
