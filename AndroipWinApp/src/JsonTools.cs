/*
 * Wraps a JObject: putField adds or replaces a named value, wrapping plain objects in a JValue,
 * and toString renders the object as compact single-line JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonTools
{
    class Json
    {
        public JObject jsonSubClassOBJ = new JObject();

        public void putField(String name, object value)
        {
            jsonSubClassOBJ[name] = value as JToken ?? new JValue(value);
        }

        public String toString()
        {
            return jsonSubClassOBJ.ToString(Formatting.None);
        }
    }
}
