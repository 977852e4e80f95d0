// Stand-in for UnityEngine.Assertions (Unity engine, not available here): a failed assertion is logged, not thrown.
namespace UnityEngine.Assertions
{
    public static partial class Assert
    {
        static void Fail(string what, string message) => Debug.LogError("Assertion failure. " + what + (string.IsNullOrEmpty(message) ? "" : "\n" + message));

        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!(value is Object o ? o == null : value == null)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (value is Object o ? o == null : value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
    }
}
