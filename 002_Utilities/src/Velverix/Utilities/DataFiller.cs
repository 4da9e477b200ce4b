using System;
using System.Collections.Generic;
using DataReflection;

namespace Velverix.Utilities
{
    /// <summary>
    /// Fills a data object's public fields and properties from a table keyed by member name, and
    /// turns an object back into such a table. Members marked [DataFiller.Ignore] take no part.
    /// </summary>
    public static class DataFiller
    {
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
        public class Ignore : Attribute
        {
        }

        /// <summary>
        /// Fails when a member has no entry in the table, cannot be written, or the value does not
        /// convert to the member's type.
        /// </summary>
        public static bool Fill<T>(T target, Dictionary<string, object> data)
        {
            if (target == null || data == null)
            {
                return false;
            }
            foreach (DataMember member in DataMember.GetMembers(target.GetType(), typeof(Ignore)))
            {
                object value;
                if (!member.CanWrite || !data.TryGetValue(member.Name, out value))
                {
                    return false;
                }
                try
                {
                    member.SetValue(target, ConvertValue(value, member.Type));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ToDictionary<T>(T data, out Dictionary<string, object> table)
        {
            table = new Dictionary<string, object>();
            if (data == null)
            {
                return false;
            }
            foreach (DataMember member in DataMember.GetMembers(data.GetType(), typeof(Ignore)))
            {
                table[member.Name] = member.GetValue(data);
            }
            return true;
        }

        private static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, Convert.ToInt64(value));
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
