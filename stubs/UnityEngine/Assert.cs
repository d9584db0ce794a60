// Stand-in for the Unity engine (UnityEngine.Assertions.Assert): checks that throw AssertionException when they fail.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage == null ? message : message + "\n" + userMessage);
        }

        static bool IsNull(object value)
        {
            var o = value as Object;
            return ReferenceEquals(o, null) ? value == null : o == null;
        }

        /// <summary>
        /// Unity marks these checks Conditional on UNITY_ASSERTIONS, so its calls are left out of
        /// builds without that symbol; in this stub they always run.
        /// </summary>
        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value, string message = null) { if (!IsNull(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value, string message = null) { if (IsNull(value)) Fail("Value was Null", message); }
        public static void IsNull<T>(T value, string message = null) where T : class { IsNull((object)value, message); }
        public static void IsNotNull<T>(T value, string message = null) where T : class { IsNotNull((object)value, message); }
        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message);
        }
    }
}
