// Stand-in for Unity's UnityException, written from this project's calls.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string _message) : base(_message)
		{
		}
	}
}
