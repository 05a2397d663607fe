// Part of the message broker stand-in: builds the message of interface type T that Publish<T>(object values)
// sends, its properties taken from the properties of values or from the members of a parsed JSON object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Pegasus.Stubs
{
    /// <summary>
    /// A message of an interface type whose property values were copied from another object.
    /// </summary>
    public class MessageProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static T Create<T>(object values) where T : class
        {
            var message = Create<T, MessageProxy>();
            var proxy = (MessageProxy)(object)message;
            foreach (var property in typeof(T).GetInterfaces().Append(typeof(T)).SelectMany(t => t.GetProperties()))
            {
                proxy._values[property.Name] = ValueOf(values, property.Name, property.PropertyType);
            }
            return message;
        }

        private static object ValueOf(object values, string name, Type type)
        {
            object value = null;
            if (values is JsonElement json)
            {
                foreach (var member in json.EnumerateObject())
                {
                    if (string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase))
                        value = member.Value.Deserialize(type, JsonSerializerOptions.Web);
                }
            }
            else
            {
                value = values?.GetType().GetProperty(name)?.GetValue(values);
            }
            return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return _values[targetMethod.Name.Substring("get_".Length)];
        }
    }
}
