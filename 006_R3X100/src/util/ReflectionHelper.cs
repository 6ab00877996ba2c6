/*
 * Resolves dotted paths such as "mode.2.gain" through public fields, properties and array elements
 * of an object graph, and reads or writes integer values there. search walks the path and returns
 * the object that holds the last segment, together with the matching member or array index.
 * setAttribute and getAttribute build on search and differ in error handling: setAttribute turns
 * any exception into a result code, while getAttribute lets exceptions through. analyseObject
 * flattens an object into a dictionary keyed in the same dotted form, so its keys can be fed back
 * into getAttribute and setAttribute, and analyse narrows that dictionary to long values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace R3X_1_0_0.util
{
    public class ReflectionHelper
    {
        // ############################################################

        public class ReflectionSearch
        {
            /// <summary>
            /// Object that owns the last path segment; when ArrayIndex is set, this is the array
            /// itself.
            /// </summary>
            public object Instance { get; set; }

            public FieldInfo Field { get; set; }
            public PropertyInfo Property { get; set; }

            /// <summary>
            /// Stays -1 unless the last segment is a numeric index into an array that has no field
            /// or property of that name.
            /// </summary>
            public int ArrayIndex { get; set; } = -1;
        }

        public static ReflectionSearch search(object obj, string attribute)
        {
            ReflectionSearch result = null;

            Type type = obj.GetType();
            FieldInfo fieldInfo = null;
            PropertyInfo propertyInfo = null;

            // Consumes one segment per pass while a dot remains, so the last segment is left in
            // attribute for the lookup below. Example "mode.2.gain": "mode" resolves to an array,
            // "2" selects its third element, and "gain" is left.
            while (attribute.Contains('.') && (type != null) && (obj != null))
            {
                string part = attribute.Substring(0, attribute.IndexOf("."));
                attribute = attribute.Substring(part.Length + 1);

                if (!type.IsArray)
                {
                    // A field wins over a property of the same name. A name matching neither sets
                    // type and obj to null, which ends the loop and makes search return null.
                    fieldInfo = type.GetField(part);
                    if (fieldInfo != null)
                    {
                        type = fieldInfo.FieldType;
                        obj = fieldInfo.GetValue(obj);
                    }
                    else
                    {
                        propertyInfo = type.GetProperty(part);
                        if (propertyInfo != null)
                        {
                            type = propertyInfo.PropertyType;
                            obj = propertyInfo.GetValue(obj);
                        }
                        else
                        {
                            type = null;
                            obj = null;
                        }
                    }
                }
                else
                {
                    // A non-numeric segment throws here. An index past the last element leaves
                    // type and obj at the array, so the next segment is looked up on the array
                    // itself.
                    int arrayIndex = Convert.ToInt32(part);
                    var enumerator = obj as System.Collections.IEnumerable;
                    if (enumerator != null)
                    {
                        int index = 0;
                        foreach (var e in enumerator)
                        {
                            if (index == arrayIndex)
                            {
                                // The element's runtime type is used, so members declared only on
                                // a derived element type are found too.
                                type = e.GetType();
                                obj = e;
                                break;
                            }
                            index++;
                        }
                    }
                }
            }

            // An empty remainder, as from a trailing dot, or a path that did not resolve gives
            // null.
            if (attribute != "" && type != null && obj != null)
            {
                result = new ReflectionSearch();
                result.Field = type.GetField(attribute);
                result.Property = type.GetProperty(attribute);
                result.Instance = obj;

                // A numeric last segment counts as an array index only when the current object is
                // an array, and on an array a non-numeric segment throws. Otherwise the result
                // carries neither member nor index, which setAttribute reports as not found and
                // getAttribute as null.
                if (result.Field == null && result.Property == null)
                {
                    if (type.IsArray)
                    {
                        try
                        {
                            result.ArrayIndex = Convert.ToInt32(attribute);
                        }
                        catch
                        {
                            throw new Exception("Array index not parsable: " + attribute);
                        }
                    }
                }
            }

            return result;
        }

        // ############################################################

        public enum ReflectionType
        {
            NOT_FOUND,
            FIELD,
            PROPERTY,
            ARRAY
        }

        public enum ReflectionResultCode
        {
            OK,
            ERROR_NOT_FOUND,
            ERROR_SET_VALUE
        }

        public class ReflectionResult
        {
            public ReflectionResultCode ResultCode { get; internal set; }

            /// <summary>
            /// Stays NOT_FOUND unless a value was actually written.
            /// </summary>
            public ReflectionType ResultType { get; internal set; }

            public bool Success
            {
                get
                {
                    if (ResultCode == ReflectionResultCode.OK) return true;
                    else return false;
                }
            }
        }

        /// <summary>
        /// Writes value to the int or long target named by the path. Types are matched by
        /// Type.Name, so only Int32 and Int64 targets are written, and any other type gives
        /// ERROR_SET_VALUE.
        /// </summary>
        public static ReflectionResult setAttribute(object obj, string attribute, long value)
        {
            var result = new ReflectionResult();
            result.ResultCode = ReflectionResultCode.OK;
            result.ResultType = ReflectionType.NOT_FOUND;

            // Every exception ends as ERROR_SET_VALUE, for example a non-numeric array index, an
            // index outside the array, or a property without a setter.
            try
            {
                var searchResult = search(obj, attribute);

                if (searchResult != null)
                {
                    if (searchResult.Field != null)
                    {
                        if (searchResult.Field.FieldType.Name == "Int32")
                        {
                            // The cast is unchecked unless the project enables checked arithmetic,
                            // so a value beyond the int range keeps only its low 32 bits:
                            // 4294967301 becomes 5.
                            int val = (int)value;
                            searchResult.Field.SetValue(searchResult.Instance, val);
                            result.ResultType = ReflectionType.FIELD;
                        }
                        else
                            if (searchResult.Field.FieldType.Name == "Int64")
                        {
                            long val = value;
                            searchResult.Field.SetValue(searchResult.Instance, val);
                            result.ResultType = ReflectionType.FIELD;
                        }
                        else
                            result.ResultCode = ReflectionResultCode.ERROR_SET_VALUE;
                    }
                    else
                    {
                        if (searchResult.Property != null)
                        {
                            if (searchResult.Property.PropertyType.Name == "Int32")
                            {
                                int val = (int)value;
                                // Default binding flags with no binder, index or culture make this
                                // a plain assignment to a non-indexed property.
                                searchResult.Property.SetValue(searchResult.Instance, val, BindingFlags.Default, null, null, null);
                                result.ResultType = ReflectionType.PROPERTY;
                            }
                            else
                                if (searchResult.Property.PropertyType.Name == "Int64")
                            {
                                long val = value;
                                searchResult.Property.SetValue(searchResult.Instance, val, BindingFlags.Default, null, null, null);
                                result.ResultType = ReflectionType.PROPERTY;
                            }
                            else
                                result.ResultCode = ReflectionResultCode.ERROR_SET_VALUE;
                        }
                        else
                        {
                            // Reached when the last segment was an index. Instance is then the
                            // array, and only int[] and long[] can be written.
                            if (searchResult.ArrayIndex >= 0)
                            {
                                if (searchResult.Instance is Int32[])
                                {
                                    var arr = (int[])searchResult.Instance;
                                    arr[searchResult.ArrayIndex] = (int)value;
                                    result.ResultType = ReflectionType.ARRAY;
                                }
                                else if (searchResult.Instance is Int64[])
                                {
                                    var arr = (long[])searchResult.Instance;
                                    arr[searchResult.ArrayIndex] = value;
                                    result.ResultType = ReflectionType.ARRAY;
                                }
                                else
                                    result.ResultCode = ReflectionResultCode.ERROR_SET_VALUE;
                            }
                            else
                            {
                                // The last segment named no field or property and was not an array
                                // index.
                                result.ResultCode = ReflectionResultCode.ERROR_NOT_FOUND;
                            }
                        }
                    }
                }
                else
                {
                    result.ResultCode = ReflectionResultCode.ERROR_NOT_FOUND;
                }
            }
            catch
            {
                result.ResultCode = ReflectionResultCode.ERROR_SET_VALUE;
            }

            return result;
        }

        // ############################################################

        public static long? getAttribute(string attribute, object config)
        {
            // Returns the value at the path widened to long. It returns null if the path does not
            // resolve or the value is neither int nor long, which includes bool and string values.
            // Unlike setAttribute, nothing is caught here, so a non-numeric array index, or a
            // final index outside the array, throws to the caller.
            long? result = null;

            var searchResult = search(config, attribute);

            if (searchResult != null)
            {
                if (searchResult.Field != null || searchResult.Property != null || searchResult.ArrayIndex >= 0)
                {
                    // Same precedence as search: field first, then property, then array element.
                    var val = searchResult.Field != null ? searchResult.Field.GetValue(searchResult.Instance)
                        : searchResult.Property != null ? searchResult.Property.GetValue(searchResult.Instance, null)
                        : ((System.Array)searchResult.Instance).GetValue(searchResult.ArrayIndex);
                    if (val is int) result = (int)val;
                    else if (val is long) result = (long)val;
                }
            }

            return result;
        }

        // ############################################################

        public static Dictionary<string, object> analyseObject(object ana, string prefix = "")
        {
            // Flattens the public members of ana into path keys and values, fields first, then
            // properties without index parameters. Keys join prefix and member name with dots and
            // then trim dots at both ends: a top-level field "gain" gets the key "gain", and under
            // prefix "mode.1" it gets "mode.1.gain". Only int, long, bool and string leaves are
            // kept; nulls, other value types and enums are left out.
            Dictionary<string, object> values = new Dictionary<string, object>();
            var myType = ana.GetType();
            FieldInfo[] myFields = myType.GetFields();

            foreach (var f in myFields)
            {
                var t = f.FieldType;
                // Static fields are skipped here. The property loop below has no such filter, and
                // GetProperties also returns public static properties.
                if (!f.IsStatic)
                {
                    // Arrays of the four leaf types give one key per element, with the index as
                    // the last segment, e.g. "limits.0" and "limits.1". Any other non-null array
                    // is recursed element by element with the index in the prefix, and a null
                    // array adds nothing.
                    if (t.IsArray)
                    {
                        var val = (System.Array)f.GetValue(ana);

                        if (val is Int32[])
                        {
                            var varr = (Int32[])val;
                            for (int i = 0; i < varr.Length; i++)
                            {
                                values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                            }
                        }
                        else if (val is Int64[])
                        {
                            var varr = (Int64[])val;
                            for (int i = 0; i < varr.Length; i++)
                            {
                                values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                            }
                        }
                        else if (val is bool[])
                        {
                            var varr = (bool[])val;
                            for (int i = 0; i < varr.Length; i++)
                            {
                                values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                            }
                        }
                        else if (val is string[])
                        {
                            var varr = (string[])val;
                            for (int i = 0; i < varr.Length; i++)
                            {
                                values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                            }
                        }
                        else if (val != null)
                        {
                            for (int i = 0; i < val.Length; i++)
                            {
                                var element = val.GetValue(i);
                                // Concat plus ToDictionary rebuilds the dictionary on each merge
                                // and throws if a key repeats.
                                values = values.Concat(analyseObject(element, prefix + "." + f.Name + "." + i.ToString())).ToDictionary(e => e.Key, e => e.Value);
                            }
                        }
                    }
                    else if (t.IsClass)
                    {
                        // Non-null class members other than strings are recursed with the member
                        // name added to the prefix. Strings and null references fall to the else
                        // branch, where only non-null strings are kept.
                        if (t.FullName != "System.String" && f.GetValue(ana) != null)
                        {
                            values = values.Concat(analyseObject(f.GetValue(ana), prefix + "." + f.Name)).ToDictionary(e => e.Key, e => e.Value);
                        }
                        else
                        {
                            var val = f.GetValue(ana);
                            if (val is Int32 || val is Int64 || val is bool || val is string)
                            {
                                var name = prefix + "." + f.Name;
                                name = name.Trim('.');
                                values.Add(name, val);
                            }
                        }
                    }
                    else
                    {
                        // For value-type fields only int, long and bool pass the check; other
                        // structs, floating-point values and enums add nothing.
                        var val = f.GetValue(ana);
                        if (val is Int32 || val is Int64 || val is bool || val is string)
                        {
                            var name = prefix + "." + f.Name;
                            name = name.Trim('.');
                            values.Add(name, val);
                        }
                    }
                }
            }

            // Indexers are excluded because GetValue without index arguments fails for them.
            PropertyInfo[] myProps = myType.GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToArray();
            foreach (var f in myProps)
            {
                var t = f.PropertyType;
                // Same handling as for fields, applied to property values.
                if (t.IsArray)
                {
                    var val = (System.Array)f.GetValue(ana, null);

                    if (val is Int32[])
                    {
                        var varr = (Int32[])val;
                        for (int i = 0; i < varr.Length; i++)
                        {
                            values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                        }
                    }
                    else if (val is Int64[])
                    {
                        var varr = (Int64[])val;
                        for (int i = 0; i < varr.Length; i++)
                        {
                            values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                        }
                    }
                    else if (val is bool[])
                    {
                        var varr = (bool[])val;
                        for (int i = 0; i < varr.Length; i++)
                        {
                            values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                        }
                    }
                    else if (val is string[])
                    {
                        var varr = (string[])val;
                        for (int i = 0; i < varr.Length; i++)
                        {
                            values.Add((prefix + "." + f.Name + "." + i.ToString()).Trim('.'), varr[i]);
                        }
                    }
                    else if (val != null)
                    {
                        for (int i = 0; i < val.Length; i++)
                        {
                            var element = val.GetValue(i);
                            values = values.Concat(analyseObject(element, prefix + "." + f.Name + "." + i.ToString())).ToDictionary(e => e.Key, e => e.Value);
                        }
                    }
                }
                else if (t.IsClass)
                {
                    if (t.FullName != "System.String" && f.GetValue(ana, null) != null)
                    {
                        values = values.Concat(analyseObject(f.GetValue(ana, null), prefix + "." + f.Name)).ToDictionary(e => e.Key, e => e.Value);
                    }
                    else
                    {
                        var val = f.GetValue(ana, null);

                        if (val is Int32 || val is Int64 || val is bool || val is string)
                        {
                            var name = prefix + "." + f.Name;
                            name = name.Trim('.');
                            values.Add(name, val);
                        }
                    }
                }
                else
                {
                    var val = f.GetValue(ana, null);

                    if (val is Int32 || val is Int64 || val is bool || val is string)
                    {
                        var name = prefix + "." + f.Name;
                        name = name.Trim('.');
                        values.Add(name, val);
                    }
                }
            }

            return values;
        }

        // ############################################################

        public static Dictionary<string, long> analyse(object ana, string prefix = "")
        {
            // Keeps the numeric view of analyseObject: ints and longs as they are, bools as 1 or
            // 0, strings dropped. Example: {gain: 5, enabled: true, name: "x"} gives {gain: 5,
            // enabled: 1}.
            var result = new Dictionary<string, long>();

            var obj = analyseObject(ana, prefix);

            foreach (var elem in obj)
            {
                if (elem.Value is Int32)
                {
                    result.Add(elem.Key, (int)elem.Value);
                }
                else
                if (elem.Value is Int64)
                {
                    result.Add(elem.Key, (long)elem.Value);
                }
                else
                if (elem.Value is Boolean)
                {
                    result.Add(elem.Key, ((bool)elem.Value) ? 1 : 0);
                }
            }
            return result;
        }
        // ############################################################
    }
}
