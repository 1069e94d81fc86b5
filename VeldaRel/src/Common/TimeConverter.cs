using System;

namespace VeldaRel.Common.Converter
{
    public class TimeConverter
    {
        /// <summary>
        /// Formats as HH:MM:SS, so 3725 gives "01:02:05". Hours are not capped, so 360000 gives
        /// "100:00:00". Negative input gives "00:00:00".
        /// </summary>
        public static string SecondToHourString(int duration)
        {
            String time;
            if (duration < 0)
            {
                time = "00:00:00";
            }
            else
            {
                int hourPart = duration / 3600;
                int minutePart = (duration - 3600 * hourPart) / 60;
                int secondPart = (duration - 3600 * hourPart) % 60;

                time = Convert.ToString(hourPart).PadLeft(2, '0')
                + ":"
                + Convert.ToString(minutePart).PadLeft(2, '0')
                + ":"
                + Convert.ToString(secondPart).PadLeft(2, '0');
            }
            return time;
        }

        /// <summary>
        /// Minutes are not folded into hours, so 3725 gives "62:05". Zero and negative input both
        /// give "00:00".
        /// </summary>
        public static string SecondToMinuteString(int duration)
        {
            String time;
            if (duration <= 0)
            {
                time = "00:00";
            }
            else
            {
                int minutePart = duration / 60;
                int secondPart = (duration - 60 * minutePart) % 60;
                time = Convert.ToString(minutePart).PadLeft(2, '0')
                       + ":"
                       + Convert.ToString(secondPart).PadLeft(2, '0');
            }

            return time;
        }
    }
}
