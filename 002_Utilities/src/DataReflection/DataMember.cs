/*
 * Wraps a public instance field or property so callers can read its name, type and writability and
 * get or set its value the same way for both kinds. GetMembers lists the matching fields first and
 * then the properties, skipping any member that carries the given attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DataReflection
{
    /// <summary>
    /// A public instance field or property of a data class, read and written by name.
    /// </summary>
    public class DataMember
    {
        /// <summary>
        /// GetMembers sets exactly one of these two. Every accessor checks m_field first and falls
        /// back to m_property.
        /// </summary>
        private FieldInfo m_field;
        private PropertyInfo m_property;

        public string Name
        {
            get { return m_field != null ? m_field.Name : m_property.Name; }
        }

        public Type Type
        {
            get { return m_field != null ? m_field.FieldType : m_property.PropertyType; }
        }

        public bool CanWrite
        {
            // A readonly field counts as not writable. A property counts as writable when it has a
            // set accessor.
            get { return m_field != null ? !m_field.IsInitOnly : m_property.CanWrite; }
        }

        public static List<DataMember> GetMembers(Type type, Type ignoreAttribute)
        {
            List<DataMember> members = new List<DataMember>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsDefined(ignoreAttribute, true))
                {
                    members.Add(new DataMember { m_field = field });
                }
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are left out, because they cannot be read or written without index
                // arguments.
                if (property.GetIndexParameters().Length == 0 && !property.IsDefined(ignoreAttribute, true))
                {
                    members.Add(new DataMember { m_property = property });
                }
            }
            return members;
        }

        public object GetValue(object target)
        {
            return m_field != null ? m_field.GetValue(target) : m_property.GetValue(target);
        }

        public void SetValue(object target, object value)
        {
            if (m_field != null)
            {
                m_field.SetValue(target, value);
            }
            else
            {
                m_property.SetValue(target, value);
            }
        }
    }
}
