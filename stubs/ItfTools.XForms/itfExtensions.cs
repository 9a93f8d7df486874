// Stand-in of the maker's ItfTools library: the conversion and SQL text helpers SelvaLia calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ItfTools
{
    public static class itfExtensions
    {
        /// <summary>
        /// Null and DBNull give the default.
        /// </summary>
        public static string ToStringDef(this object AValue, string ADefault = "")
        {
            return ((AValue == null) || (AValue is DBNull)) ? ADefault : AValue.ToString();
        }

        public static int ParseAsInt(this object AValue, int ADefault = 0)
        {
            if ((AValue is IConvertible) && !(AValue is string) && !(AValue is DBNull))
                return Convert.ToInt32(AValue, CultureInfo.InvariantCulture);
            return int.TryParse(AValue.ToStringDef().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int iResult) ? iResult : ADefault;
        }

        /// <summary>
        /// Numbers as they are; text with a decimal point or comma.
        /// </summary>
        public static double ParseAsDouble(this object AValue, double ADefault = 0.0)
        {
            if ((AValue is IConvertible) && !(AValue is string) && !(AValue is DBNull))
                return Convert.ToDouble(AValue, CultureInfo.InvariantCulture);
            return double.TryParse(AValue.ToStringDef().Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double dResult) ? dResult : ADefault;
        }

        /// <summary>
        /// A bool as it is, a number other than 0, or the text "true".
        /// </summary>
        public static bool ParseAsBool(this object AValue)
        {
            if (AValue is bool bValue)
                return bValue;
            if (AValue.ToStringDef().Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;
            return AValue.ParseAsDouble() != 0.0;
        }

        /// <summary>
        /// A quoted SQL literal with the quotes doubled; null gives an empty literal.
        /// </summary>
        public static string ToStringMSSQL(this string AValue)
        {
            return "'" + AValue.ToStringDef().Replace("'", "''") + "'";
        }

        /// <summary>
        /// The literal 'yyyyMMdd', read alike by SQL Server and PostgreSQL.
        /// </summary>
        public static string ToDateMSSQL(this DateTime AValue)
        {
            return "'" + AValue.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
        }

        public static string ToMSSQL(this double AValue, string AFormat)
        {
            return AValue.ToString(AFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "" for an empty filter, else " op (filter)".
        /// </summary>
        public static string ToSQLWhereIfNotEmpty(this string AFilter, string AOperator)
        {
            return (AFilter.ToStringDef() == "") ? "" : $" {AOperator} ({AFilter})";
        }

        /// <summary>
        /// The [Description] of the enum value, else its name.
        /// </summary>
        public static string GetDescription(this Enum AValue)
        {
            FieldInfo oField = AValue.GetType().GetField(AValue.ToString());
            return oField?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? AValue.ToString();
        }

        public static string JoinToString(this IEnumerable<string> AItems, string ASeparator, bool AVynechatPrazdne)
        {
            return string.Join(ASeparator, AVynechatPrazdne ? AItems.Where(s => s.ToStringDef() != "") : AItems);
        }
    }

    /// <summary>
    /// A dictionary whose TryAdd keeps the first value of a key.
    /// </summary>
    public class itfXmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public bool TryAdd(TKey AKey, TValue AValue)
        {
            if (ContainsKey(AKey))
                return false;
            Add(AKey, AValue);
            return true;
        }
    }
}
