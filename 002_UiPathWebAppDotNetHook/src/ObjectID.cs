/*
 * Wraps a uint identifier as a value type. It round-trips through decimal text with `ToString` and
 * `Parse`, supports increment, and compares by the underlying number.
 */
namespace UiPath.WebAppDotNetHook
{
    struct ObjectID
    {
        public ObjectID(uint id)
        {
            Value = id;
        }


        uint Value 
        {
            get; set;
        }


        public override string ToString()
        {
            return Value.ToString();
        }

        public static ObjectID Parse(string s)
        {
            // `uint.Parse` throws on text that is not numeric, is negative or is out of range.
            return new ObjectID(uint.Parse(s));
        }

        public static ObjectID operator ++(ObjectID a)
        {
            // In the default unchecked context, incrementing `uint.MaxValue` wraps to 0.
            return new ObjectID(a.Value + 1);
        }

        public static bool operator <(ObjectID a, ObjectID b)
        {
            return a.Value < b.Value;
        }
        public static bool operator >(ObjectID a, ObjectID b)
        {
            return a.Value > b.Value;
        }
    }
}
