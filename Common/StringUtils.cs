using System;
using System.Globalization;

namespace Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The date as the reports print it in their footer, e.g. "24.12.2024".
        /// </summary>
        public static string GetFormattedDateString(DateTime date)
        {
            return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }
}
