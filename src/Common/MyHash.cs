/*
 * Hashtable whose Set adds or overwrites a key and whose Get returns null for a missing key
 * instead of throwing; a stored null value looks the same as an absent key.
 */
using System.Collections;

namespace Normetro.Frame.Common
{
    public class MyHash : Hashtable
    {
        public void Set(object key, object value)
        {
            if (ContainsKey(key))
                this[key] = value;
            else
                Add(key, value);
        }
        public object Get(object key)
        {
            if (this.ContainsKey(key))
                return this[key];
            return null;
        }

    }
}
