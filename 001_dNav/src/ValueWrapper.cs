namespace dNav
{
    public class ValueWrapper<T>
    {
        // This class allows a const integer to also possibly include a null value.
        //   use: ValueWrapper<int> myValue = 5;  <- use the inner type like an int
        public T Value { get; set; }
        public ValueWrapper() { } //needed for XML serialization/deserialization
        public ValueWrapper(T value)
        {
            Value = value;
        }
        /// <summary>
        /// A null wrapper converts to default(T), for example 0 for int, instead of throwing.
        /// </summary>
        public static implicit operator T(ValueWrapper<T> wrapper)
        {
            if (wrapper == null)
            {
                return default(T);
            }
            return wrapper.Value;
        }
    }
}
