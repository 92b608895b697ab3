using System;

namespace Domain
{
    public static class DateTimeExt
    {
        /// <summary>
        /// The date that means "never".
        /// </summary>
        public static readonly DateTime MaxValue = DateTime.MaxValue;
    }
}
