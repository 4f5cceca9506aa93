/*
 * Turns a remaining time into a localized spoken announcement for a WPF binding. Convert checks
 * the target type, maps a null value to the finished text and hands a TimeSpan to GetAnnouncement.
 * GetAnnouncement rounds to whole seconds and picks a text by threshold. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalsaTra.Converters
{
    public class TimeSpanToAnnouncementConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target must accept a string, such as string or object; any other target type
            // throws.
            if (!targetType.IsAssignableFrom(typeof(string)))
            {
                throw new ApplicationException(string.Format("{0} targetType NOT 'string', but {1}!", nameof(TimeSpanToAnnouncementConverter), targetType));
            }

            if (value == null)
            {
                return Resources.Texts.AccessibilityTimerAnnouncementFinished;
            }

            if (!(value is TimeSpan))
            {
                throw new ApplicationException(string.Format("{0} got NOT a 'TimeSpan', but {1}!", nameof(TimeSpanToAnnouncementConverter), value));
            }
            var timeSpan = (TimeSpan) value;
            return GetAnnouncement(timeSpan);
        }

        public static string GetAnnouncement(TimeSpan timeLeft)
        {
            // Rounding comes first, so 0.4 seconds counts as 0 and announces finished; Math.Round
            // rounds halves to even, so 10.5 becomes 10.
            var timeLeftSeconds = (int)Math.Round(timeLeft.TotalSeconds);
            string announcement;
            switch (timeLeftSeconds)
            {
                // Cases are tried in order, so each one covers the range just above the previous
                // bound; for example, 11 to 30 seconds gets the 30-second text.
                case var t when t <= 0:
                    announcement = Resources.Texts.AccessibilityTimerAnnouncementFinished;
                    break;
                case var t when t <= 10:
                    announcement = Resources.Texts.AccessibilityTimerAnnouncement10SecondsLeft;
                    break;
                case var t when t <= 30:
                    announcement = Resources.Texts.AccessibilityTimerAnnouncement30SecondsLeft;
                    break;
                case var t when t <= 60:
                    announcement = Resources.Texts.AccessibilityTimerAnnouncementMinuteLeft;
                    break;
                default:
                    // Above 60 rounded seconds, the minute count is rounded up from the unrounded
                    // span: 61 seconds gives 2 and 150 seconds gives 3.
                    announcement = string.Format(Resources.Texts.AccessibilityTimerAnnouncementMinutesLeft, (int)Math.Ceiling(timeLeft.TotalMinutes));
                    break;
            }

            return announcement;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
