/*
 * Keeps one DateTime that is meant to be in UTC and converts it to local time for display, with
 * static helpers that convert plain and nullable values in both directions. A value of kind
 * Unspecified is taken as UTC when converting to local, but as local when converting to UTC; the
 * constructor also treats Unspecified input as local.
 */
using System;

namespace CaldaRel
{
    public class VdcLocalizableDateTime
    {
        /// <summary>
        /// The property is public and writable, so a value of any Kind can be stored in it; the
        /// getters therefore check Kind instead of assuming UTC.
        /// </summary>
        public DateTime _datetimeUtc { get; set; }

        public VdcLocalizableDateTime()
        {
            // MinValue marks "no time", which ToString shows as "-".
            _datetimeUtc = DateTime.MinValue;
        }

        public VdcLocalizableDateTime(DateTime dt)
        {
            _datetimeUtc = TimeZoneInfo.ConvertTimeToUtc(dt);
        }

        public DateTime GetUtcDateTime()
        {
            // Unspecified counts as already UTC, as for a time parsed from text without an offset;
            // only a Local value is converted.
            if (_datetimeUtc.Kind == DateTimeKind.Utc ||
                _datetimeUtc.Kind == DateTimeKind.Unspecified)
                return _datetimeUtc;
            return TimeZoneInfo.ConvertTimeToUtc(_datetimeUtc, TimeZoneInfo.Local);
        }

        public DateTime GetLocalDateTime()
        {
            // For example, in a UTC+2 zone a stored 10:00 of kind Utc or Unspecified comes back as
            // 12:00 local, while a Local value is returned unchanged.
            if (_datetimeUtc.Kind == DateTimeKind.Utc ||
                _datetimeUtc.Kind == DateTimeKind.Unspecified)
            {
                return TimeZoneInfo.ConvertTimeFromUtc(_datetimeUtc, TimeZoneInfo.Local);
            }
            return _datetimeUtc;
        }

        public void SetFromUtcTime(DateTime utcTime)
        {
            _datetimeUtc = utcTime;
        }

        public override string ToString()
        {
            if (_datetimeUtc == DateTime.MinValue)
                return "-";
            return GetLocalDateTime().ToString();
        }

        public static DateTime? UtcToLocal(DateTime? dtUtc)
        {
            if (!dtUtc.HasValue)
                return dtUtc;

            if (dtUtc.Value.Kind == DateTimeKind.Utc ||
                dtUtc.Value.Kind == DateTimeKind.Unspecified)
            {
                return dtUtc.Value.ToLocalTime();
            }
            return dtUtc;
        }

        public static DateTime UtcToLocal(DateTime dtUtc)
        {
            DateTime dtLocal = dtUtc;
            if (dtUtc.Kind == DateTimeKind.Utc ||
                dtUtc.Kind == DateTimeKind.Unspecified)
            {
                dtLocal = dtUtc.ToLocalTime();
            }
            return dtLocal;
        }

        public static DateTime? LocalToUtc(DateTime? dtLocalNullable)
        {
            if (!dtLocalNullable.HasValue)
                return null;

            DateTime dt = dtLocalNullable.Value;

            switch (dt.Kind)
            {
                case DateTimeKind.Utc:
                    return dt;
                case DateTimeKind.Unspecified:
                    return dt.ToUniversalTime();
                case DateTimeKind.Local:
                    return dt.ToUniversalTime();
                // DateTimeKind has only Utc, Unspecified and Local, so this branch is reached only
                // for a value cast from another number.
                default:
                    return null;
            }
        }

        public static DateTime LocalToUtc(DateTime dtLocal)
        {
            switch (dtLocal.Kind)
            {
                case DateTimeKind.Utc:
                    return dtLocal;
                case DateTimeKind.Unspecified:
                    return dtLocal.ToUniversalTime();
                case DateTimeKind.Local:
                    return dtLocal.ToUniversalTime();
                default:
                    return dtLocal;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as VdcLocalizableDateTime;
            if (other == null)
                return false;

            // DateTime.Equals compares ticks only, so the same clock time with different Kind
            // values counts as equal.
            return _datetimeUtc.Equals(other._datetimeUtc);
        }

        public override int GetHashCode()
        {
            return _datetimeUtc.GetHashCode();
        }

    }
}
