/*
 * Returns the value stored in the application properties under key when it is a T, otherwise
 * initialValue.
 */
using Xamarin.Forms;

namespace dNav
{
    public static class PropertyManager
    {
        public static T SimulateOldGet<T>(string key, T initialValue)
        {
            if (Application.Current.Properties.TryGetValue(key, out var obj))
            {
                if (obj is T t)
                    return t;
            }
            return initialValue;
        }
    }
}
