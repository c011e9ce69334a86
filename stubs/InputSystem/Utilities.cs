// Stand-in for Unity Input System: ReadOnlyArray and the name(parameters) parsing used by interactions and processors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.InputSystem.Utilities
{
    public partial struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        internal readonly TValue[] m_Array;
        internal readonly int m_StartIndex;
        internal readonly int m_Length;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
            m_StartIndex = 0;
            m_Length = array != null ? array.Length : 0;
        }

        public int Count => m_Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return m_Array[m_StartIndex + index];
            }
        }

        public TValue[] ToArray()
        {
            TValue[] result = new TValue[m_Length];
            if (m_Length > 0)
            {
                Array.Copy(m_Array, m_StartIndex, result, 0, m_Length);
            }
            return result;
        }

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < m_Length; i++)
            {
                if (predicate(m_Array[m_StartIndex + i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public Enumerator GetEnumerator() => new Enumerator(m_Array, m_StartIndex, m_Length);
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);

        public override string ToString() => "ReadOnlyArray<" + typeof(TValue).Name + ">(" + m_Length + ")";

        public struct Enumerator : IEnumerator<TValue>
        {
            private readonly TValue[] m_Array;
            private readonly int m_Start;
            private readonly int m_End;
            private int m_Index;

            internal Enumerator(TValue[] array, int start, int length)
            {
                m_Array = array;
                m_Start = start;
                m_End = start + length;
                m_Index = start - 1;
            }

            public bool MoveNext() => ++m_Index < m_End;
            public void Reset() => m_Index = m_Start - 1;
            public TValue Current => m_Array[m_Index];
            object IEnumerator.Current => Current;
            public void Dispose() { }
        }
    }

    public partial struct NamedValue
    {
        public string name { get; set; }
        /// <summary>
        /// value holds raw text in this stub, whereas the Input System's NamedValue stores a typed
        /// PrimitiveValue.
        /// </summary>
        public string value { get; set; }

        public override string ToString() => name + "=" + value;
    }

    public partial struct NameAndParameters
    {
        public string name { get; set; }
        public ReadOnlyArray<NamedValue> parameters { get; set; }

        public static NameAndParameters Parse(string text)
        {
            List<NameAndParameters> list = ParseMultiple(text);
            if (list.Count == 0)
            {
                throw new ArgumentException("Expecting name and parameters but got '" + text + "'", nameof(text));
            }
            return list[0];
        }

        public static List<NameAndParameters> ParseMultiple(string text)
        {
            List<NameAndParameters> result = new List<NameAndParameters>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return result;
            }
            int pos = 0;
            while (pos < text.Length)
            {
                int start = pos;
                while (pos < text.Length && text[pos] != '(' && text[pos] != ',' && text[pos] != ';')
                {
                    pos++;
                }
                string name = text.Substring(start, pos - start).Trim();
                List<NamedValue> parameters = new List<NamedValue>();
                if (pos < text.Length && text[pos] == '(')
                {
                    int close = text.IndexOf(')', pos);
                    if (close < 0)
                    {
                        close = text.Length;
                    }
                    string inner = text.Substring(pos + 1, close - pos - 1);
                    foreach (string part in inner.Split(','))
                    {
                        string trimmed = part.Trim();
                        if (trimmed.Length == 0)
                        {
                            continue;
                        }
                        int eq = trimmed.IndexOf('=');
                        parameters.Add(eq < 0
                            ? new NamedValue { name = trimmed, value = "true" }
                            : new NamedValue { name = trimmed.Substring(0, eq).Trim(), value = trimmed.Substring(eq + 1).Trim() });
                    }
                    pos = close + 1;
                }
                while (pos < text.Length && (text[pos] == ',' || text[pos] == ';' || char.IsWhiteSpace(text[pos])))
                {
                    pos++;
                }
                if (name.Length > 0)
                {
                    result.Add(new NameAndParameters { name = name, parameters = parameters.ToArray() });
                }
            }
            return result;
        }

        internal void ApplyTo(object target)
        {
            Type type = target.GetType();
            foreach (NamedValue parameter in parameters)
            {
                // A parameter with no matching public field is skipped here, and a value that
                // fails to convert leaves the field unchanged; the Input System's
                // NamedValue.ApplyToObject throws an ArgumentException when the field is missing.
                FieldInfo field = type.GetField(parameter.name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                {
                    continue;
                }
                object converted = ConvertParameter(parameter.value, field.FieldType);
                if (converted != null)
                {
                    field.SetValue(target, converted);
                }
            }
        }

        private static object ConvertParameter(string value, Type type)
        {
            try
            {
                if (type == typeof(bool))
                {
                    return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                }
                if (type.IsEnum)
                {
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)
                        ? Enum.ToObject(type, number)
                        : Enum.Parse(type, value, true);
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString() => parameters.Count == 0 ? name : name + "(" + string.Join(",", parameters.ToArray()) + ")";
    }
}
