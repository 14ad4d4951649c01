/*
 * Reads and writes public fields of an object graph by dotted path using reflection, where a name
 * selects a field and a number selects an array element, as in "items.2.count". getField resolves
 * such a path to a field and the object holding it. setAttribute and getAttribute build on
 * getField to write or read integer values. analyse walks the graph the other way, flattening it
 * into keys of the same path form mapped to long values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;

namespace TalsaLia.util
{
    public class ReflectionHelper
    {
        /// <summary>
        /// Returns true only when the path ends at an Int32 or Int64 field and the write succeeds.
        /// Other field types, unresolved paths and any exception give false.
        /// </summary>
        public static bool setAttribute( string attribute, long value, object config)
        {
            bool ret = false;
            try
            {
                ReflectionField refField = getField( attribute, config );

                if (refField != null && refField.field != null)
                {
                    // The type is matched by its short name, so nullable or other integer types
                    // are left unwritten.
                    if (refField.field.FieldType.Name == "Int32")
                    {
                        // A value outside the int range throws here, so nothing is written.
                        int newValue = checked((int)value);
                        refField.field.SetValue(refField.instance, newValue);
                        ret = true;
                    }
                    else if (refField.field.FieldType.Name == "Int64")
                    {
                        refField.field.SetValue(refField.instance, value);
                       
                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns null when the path does not resolve or the field holds something other than int
        /// or long. There is no catch here, so exceptions from getField reach the caller.
        /// </summary>
        public static long? getAttribute( string attribute, object config )
        {
            long? ret = null;
            ReflectionField refField = getField(attribute, config);

            if (refField != null && refField.field != null )
            {
                object value = refField.field.GetValue(refField.instance);
                if (value is int)
                {
                    ret = (int)value;
                }
                else if (value is long)
                {
                    ret = (long)value;
                }
            }

            return ret;

        }

        /// <summary>
        /// Example: "items.2.count" takes field items, then element 2 of it, then looks up count on
        /// that element's runtime type. The result is null when an earlier step fails or a null is
        /// met. It has a null field when only the last name is missing, which is why callers check
        /// both.
        /// </summary>
        public static ReflectionField getField( string attribute, object config )
        {
            ReflectionField refField = null;
            Type type = config.GetType();
            object classInstance = config;
            FieldInfo fieldInfo = null;
            // Each pass consumes the text up to the first dot, and the last segment stays in
            // attribute for the lookup after the loop.
            while (attribute.Contains('.') && type != null && classInstance != null)
            {
                string attrBeginning;
                attrBeginning = attribute.Substring(0, attribute.IndexOf("."));
                attribute = attribute.Substring(attrBeginning.Length + 1);

                if (type.IsArray == false)
                {
                    fieldInfo = type.GetField(attrBeginning);
                    if (fieldInfo != null)
                    {
                        type = fieldInfo.FieldType;
                        classInstance = fieldInfo.GetValue(classInstance);
                    }
                    else
                    {
                        type = null;
                        classInstance = null;
                    }

                }
                else
                {
                    // A non-numeric segment makes Convert.ToInt32 throw a FormatException.
                    // Elements are reached by counting through the enumeration, and an index past
                    // the end leaves type and instance unchanged.
                    int index = Convert.ToInt32(attrBeginning);

                    System.Collections.IEnumerable elemList = classInstance as System.Collections.IEnumerable;
                    if (elemList != null)
                    {
                        int count = 0;
                        foreach (object elem in elemList)
                        {
                            if (count == index)
                            {
                                // The element's runtime type is used, so fields declared on a
                                // derived element type can be reached.
                                type = elem == null ? null : elem.GetType();
                                classInstance = elem;
                                break;
                            }
                            count++;
                        }
                    }

                }
            }



            if (attribute != "" && type != null && classInstance != null)
            {
                refField = new ReflectionField();
                refField.field = type.GetField(attribute);
                refField.instance = classInstance;
            }

            return refField;
        }

        public class ReflectionField
        {
            public FieldInfo field;
            public object instance;
        }

        /// <summary>
        /// Keys are paths with leading dots trimmed, so field b inside field a under prefix ""
        /// gives "a.b". Arrays recurse per element with the index in the path, non-static class
        /// fields recurse, so a string, whose only public field is static, adds nothing, and other
        /// non-static fields are parsed from their text, so text that is not an integer throws.
        /// Null fields and elements add nothing. A duplicate key throws from Add or ToDictionary.
        /// </summary>
        public static Dictionary<string, long> analyse(string prefix, object config)
                 
        {
            Dictionary<string, long> valueDict = new Dictionary<string, long>();
            // A null field or array element has no leaves.
            if (config == null)
            {
                return valueDict;
            }

            // GetFields returns public fields only, static ones included. The static checks below
            // drop them, except for array fields.
            FieldInfo[] fields = config.GetType().GetFields();
            foreach (FieldInfo fieldinfo in fields)
            {
                
                Type type = fieldinfo.FieldType;

                if (type.IsArray)
                {
                    Array arr = (Array)fieldinfo.GetValue(config);
                    for (int i = 0; arr != null && i < arr.Length; i++)
                    {
                        // An element that is a plain number adds nothing, since Int32 and Int64
                        // expose only static public fields.
                        object inst = arr.GetValue(i);
                        // Each merge builds a new dictionary from the old entries plus the child's
                        // keys.
                        valueDict = valueDict.Concat(analyse(prefix + "." + fieldinfo.Name + "." + i.ToString(), inst)).ToDictionary(e => e.Key, e => e.Value);
                    }
                }
                else if (type.IsClass && !fieldinfo.IsStatic)
                {
                    valueDict = valueDict.Concat(analyse(prefix + "." + fieldinfo.Name, fieldinfo.GetValue(config))).ToDictionary(e => e.Key, e => e.Value);
                }
                else if( !fieldinfo.IsStatic )
                {
                    string attributname = prefix + "." + fieldinfo.Name;
                    // Trimming removes the leading dot an empty prefix leaves, turning ".a" into
                    // "a".
                    attributname = attributname.Trim(new char[] { '.' });
                    valueDict.Add(attributname, Convert.ToInt64(fieldinfo.GetValue(config).ToString()));
                }

            }
            return valueDict;

        }
        
    }
}
