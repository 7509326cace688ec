// Stand-in for UnityEngine.Assertions.Assert: a failed assertion is logged, as in a Unity player.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsNotNull(object value)
        {
            if (value == null || value is Object o && !o) Debug.LogError("Assertion failed. Value was Null");
        }
    }
}
