// Stand-in for the vendor's STHCommunication.messagedata.MessageDataProvider<T> (VALLATECCommunicationR3X_1_0_0),
// which is not in the repository: the values of an object graph of generated messages, reached by dotted paths
// ("easy.system.servo.3.minimum": fields, properties and array indices), with the constraints the message classes
// declare beside each field (TYPE_x, MIN_x, MAX_x, VALUES_x such as "18,0-17"), the defaults their setDefaultValues()
// give, and the changes since the last commit().
using STHCommunication.data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace STHCommunication.messagedata
{
    public class MessageDataProvider<T>
    {
        private readonly T data;
        private Dictionary<string, long> committed;

        /// <summary>One value was set (ChangedKey) or every value may have changed (ChangedKey null).</summary>
        public event EventHandler<DataChangedEventArgs> DataChanged;

        /// <summary>The data was committed as a whole (read from or written to the device).</summary>
        public event EventHandler<DataEventArgs> DataEvent;

        public MessageDataProvider(T data)
        {
            this.data = data;
            committed = values(data, "");
        }

        /// <summary>A value was set since the last commit.</summary>
        public bool Changes { get; private set; }

        /// <summary>The values differ from those of the last commit.</summary>
        public bool IsChanged
        {
            get
            {
                Dictionary<string, long> now = values(data, "");
                return now.Count != committed.Count || now.Any(pair => !committed.TryGetValue(pair.Key, out long value) || value != pair.Value);
            }
        }

        /// <summary>The value at key, null where the key names no number.</summary>
        public long? getAttributeLong(string key)
        {
            return number(member(holder(data, key, out string name), name));
        }

        public void setAttribute(string key, long value)
        {
            object obj = holder(data, key, out string name);
            if (obj is Array array && int.TryParse(name, out int index))
                array.SetValue(convert(value, array.GetType().GetElementType()), index);
            else if (obj?.GetType().GetField(name) is FieldInfo field && !field.IsLiteral)
                field.SetValue(obj, convert(value, field.FieldType));
            else if (obj?.GetType().GetProperty(name) is PropertyInfo property && property.CanWrite)
                property.SetValue(obj, convert(value, property.PropertyType), null);
            else
                throw new ArgumentException("unknown attribute: " + key);

            Changes = true;
            fireChange(key, value);
        }

        /// <summary>Takes the current values as the unchanged state and tells the listeners of DataEvent.</summary>
        public void commit()
        {
            committed = values(data, "");
            Changes = false;
            DataEvent?.Invoke(this, new DataEventArgs());
        }

        public void fireChange(string key, long value)
        {
            DataChanged?.Invoke(this, new DataChangedEventArgs(key, value));
        }

        public long getConstraintMinValue(string key)
        {
            object min = constant(key, "MIN_");
            List<long> allowed = getConstraintValues(key);
            return min != null ? Convert.ToInt64(min) : allowed.Count > 0 ? allowed.Min() : range(key)[0];
        }

        public long getConstraintMaxValue(string key)
        {
            object max = constant(key, "MAX_");
            List<long> allowed = getConstraintValues(key);
            return max != null ? Convert.ToInt64(max) : allowed.Count > 0 ? allowed.Max() : range(key)[1];
        }

        /// <summary>The allowed values in the order of VALUES_x ("40000,16666", "0,3-9"), empty where the field has none.</summary>
        public List<long> getConstraintValues(string key)
        {
            var result = new List<long>();
            foreach (string part in ((constant(key, "VALUES_") as string) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dash = part.IndexOf('-', 1);
                long first = Convert.ToInt64(dash > 0 ? part.Substring(0, dash) : part);
                long last = dash > 0 ? Convert.ToInt64(part.Substring(dash + 1)) : first;
                for (long value = first; value <= last; value++)
                    result.Add(value);
            }
            return result;
        }

        /// <summary>The value at key in a new graph, once the outermost message on the way that has default values set them.</summary>
        public long getDefaultValueLong(string key)
        {
            object obj = Activator.CreateInstance(data.GetType());
            bool defaults = false;
            foreach (string part in key.Split('.'))
            {
                MethodInfo setDefaultValues = obj?.GetType().GetMethod("setDefaultValues", Type.EmptyTypes);
                try
                {
                    if (!defaults && setDefaultValues != null)
                    {
                        setDefaultValues.Invoke(obj, null);
                        defaults = true;
                    }
                }
                catch (TargetInvocationException)
                {
                    // this message has no default values of its own
                }
                obj = member(obj, part);
            }
            return number(obj) ?? throw new ArgumentException("unknown attribute: " + key);
        }

        // ---------------------------------------------------------------------------------------

        /// <summary>The object that holds the last part of the path, and that part.</summary>
        private static object holder(object obj, string key, out string name)
        {
            string[] parts = key.Split('.');
            for (int i = 0; i < parts.Length - 1 && obj != null; i++)
                obj = member(obj, parts[i]);
            name = parts[parts.Length - 1];
            return obj;
        }

        private static object member(object obj, string name)
        {
            if (obj is Array array)
                return int.TryParse(name, out int index) && index >= 0 && index < array.Length ? array.GetValue(index) : null;
            if (obj?.GetType().GetField(name) is FieldInfo field)
                return field.GetValue(obj);
            if (obj?.GetType().GetProperty(name) is PropertyInfo property && property.GetIndexParameters().Length == 0)
                return property.GetValue(obj, null);
            return null;
        }

        private static long? number(object value)
        {
            if (value is bool flag)
                return flag ? 1 : 0;
            if (value is Enum || value is int || value is long || value is uint || value is short || value is ushort || value is byte || value is sbyte)
                return Convert.ToInt64(value);
            return null;
        }

        private static object convert(long value, Type type)
        {
            return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
        }

        /// <summary>The generated constant PREFIX + field name in the class that holds the field, null if it has none.</summary>
        private object constant(string key, string prefix)
        {
            object obj = holder(data, key, out string name);
            return obj?.GetType().GetField(prefix + name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }

        /// <summary>The range of the field's wire type (TYPE_x), else of a long.</summary>
        private long[] range(string key)
        {
            switch (constant(key, "TYPE_") as string)
            {
                case "uint8": return new long[] { byte.MinValue, byte.MaxValue };
                case "int8": return new long[] { sbyte.MinValue, sbyte.MaxValue };
                case "uint16": return new long[] { ushort.MinValue, ushort.MaxValue };
                case "int16": return new long[] { short.MinValue, short.MaxValue };
                case "uint32": return new long[] { uint.MinValue, uint.MaxValue };
                case "int32": return new long[] { int.MinValue, int.MaxValue };
                default: return new long[] { long.MinValue, long.MaxValue };
            }
        }

        /// <summary>Every number in the graph by its dotted path.</summary>
        private static Dictionary<string, long> values(object obj, string path, Dictionary<string, long> result = null)
        {
            result = result ?? new Dictionary<string, long>();
            long? value = number(obj);
            if (value != null)
                result[path] = value.Value;
            else if (obj is Array array)
                for (int i = 0; i < array.Length; i++)
                    values(array.GetValue(i), path + "." + i, result);
            else if (obj != null && !(obj is string))
                foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    values(field.GetValue(obj), path + "." + field.Name, result);
            return result;
        }
    }
}
