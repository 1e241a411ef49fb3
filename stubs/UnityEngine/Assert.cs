// Stand-in for Unity's Assertions.Assert (a failed assertion is logged as an error and the caller goes on, as in a release build), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string _message, string _userMessage)
			: base(string.IsNullOrEmpty(_userMessage) ? _message : _message + "\n" + _userMessage)
		{
		}
	}

	public static class Assert
	{
		// When set, a failed assertion throws AssertionException instead of being logged.
		public static bool raiseExceptions = false;

		private static void Fail(string _message, string _userMessage)
		{
			AssertionException exception = new AssertionException(_message, _userMessage);
			if (raiseExceptions)
			{
				throw exception;
			}
			Debug.LogAssertion("Assertion failed: " + exception.Message);
		}

		private static bool IsNullValue(object _value) => _value == null || (_value is Object o && !o);

		public static void IsTrue(bool _condition) => IsTrue(_condition, null);

		public static void IsTrue(bool _condition, string _message)
		{
			if (!_condition)
			{
				Fail("Value was False", _message);
			}
		}

		public static void IsFalse(bool _condition) => IsFalse(_condition, null);

		public static void IsFalse(bool _condition, string _message)
		{
			if (_condition)
			{
				Fail("Value was True", _message);
			}
		}

		public static void IsNull<T>(T _value) where T : class => IsNull(_value, null);

		public static void IsNull<T>(T _value, string _message) where T : class
		{
			if (!IsNullValue(_value))
			{
				Fail("Value was not Null", _message);
			}
		}

		public static void IsNotNull<T>(T _value) where T : class => IsNotNull(_value, null);

		public static void IsNotNull<T>(T _value, string _message) where T : class
		{
			if (IsNullValue(_value))
			{
				Fail("Value was Null", _message);
			}
		}

		public static void AreEqual<T>(T _expected, T _actual) => AreEqual(_expected, _actual, null);

		public static void AreEqual<T>(T _expected, T _actual, string _message)
		{
			if (!EqualityComparer<T>.Default.Equals(_expected, _actual))
			{
				Fail("Values are not equal.\nExpected: " + _expected + " == " + _actual, _message);
			}
		}

		public static void AreNotEqual<T>(T _expected, T _actual) => AreNotEqual(_expected, _actual, null);

		public static void AreNotEqual<T>(T _expected, T _actual, string _message)
		{
			if (EqualityComparer<T>.Default.Equals(_expected, _actual))
			{
				Fail("Values are equal.\nExpected: " + _expected + " != " + _actual, _message);
			}
		}
	}
}
