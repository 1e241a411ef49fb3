// Stand-in for Unity's Assertions.Assert (a failed assertion is logged as an error and the caller goes on, as in a release build), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage)
			: base(string.IsNullOrEmpty(userMessage) ? message : message + "\n" + userMessage)
		{
		}
	}

	/// <summary>
	/// Unlike Unity, whose assertion methods are conditional on UNITY_ASSERTIONS and drop out of
	/// builds without that symbol, these checks run on every call.
	/// </summary>
	public static class Assert
	{
		// When set, a failed assertion throws AssertionException instead of being logged.
		public static bool raiseExceptions = false;

		private static void Fail(string message, string userMessage)
		{
			AssertionException exception = new AssertionException(message, userMessage);
			if (raiseExceptions)
			{
				throw exception;
			}
			Debug.LogAssertion("Assertion failed: " + exception.Message);
		}

		private static bool IsNullValue(object value) => value == null || (value is Object o && !o);

		public static void IsTrue(bool condition) => IsTrue(condition, null);

		public static void IsTrue(bool condition, string message)
		{
			if (!condition)
			{
				Fail("Value was False", message);
			}
		}

		public static void IsFalse(bool condition) => IsFalse(condition, null);

		public static void IsFalse(bool condition, string message)
		{
			if (condition)
			{
				Fail("Value was True", message);
			}
		}

		public static void IsNull<T>(T value) where T : class => IsNull(value, null);

		public static void IsNull<T>(T value, string message) where T : class
		{
			if (!IsNullValue(value))
			{
				Fail("Value was not Null", message);
			}
		}

		public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);

		public static void IsNotNull<T>(T value, string message) where T : class
		{
			if (IsNullValue(value))
			{
				Fail("Value was Null", message);
			}
		}

		public static void IsNotNull(Object value, string message) => IsNotNull<Object>(value, message);

		public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);

		public static void AreEqual<T>(T expected, T actual, string message)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
			{
				Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
			}
		}

		public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);

		public static void AreNotEqual<T>(T expected, T actual, string message)
		{
			if (EqualityComparer<T>.Default.Equals(expected, actual))
			{
				Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
			}
		}
	}
}
