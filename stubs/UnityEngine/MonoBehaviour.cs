// Stand-in for Unity's MonoBehaviour (messages called by reflection, coroutines, Invoke), written from this project's calls.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;

		public Coroutine StartCoroutine(IEnumerator _routine) => Runtime.StartCoroutine(this, _routine, null);

		public Coroutine StartCoroutine(string _methodName) => StartCoroutine(_methodName, null);

		public Coroutine StartCoroutine(string _methodName, object _value)
		{
			IEnumerator routine = Messages.CallForEnumerator(this, _methodName, _value);
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + _methodName + "' couldn't be started!");
				return null;
			}
			return Runtime.StartCoroutine(this, routine, _methodName);
		}

		public void StopCoroutine(Coroutine _routine) => Runtime.StopCoroutine(this, _routine);

		public void StopCoroutine(IEnumerator _routine) => Runtime.StopCoroutine(this, _routine);

		public void StopCoroutine(string _methodName) => Runtime.StopCoroutine(this, _methodName);

		public void StopAllCoroutines() => Runtime.StopAllCoroutines(this);

		public void Invoke(string _methodName, float _time) => Runtime.AddInvoke(this, _methodName, _time, -1f);

		public void InvokeRepeating(string _methodName, float _time, float _repeatRate) => Runtime.AddInvoke(this, _methodName, _time, _repeatRate);

		public void CancelInvoke() => Runtime.CancelInvoke(this, null);

		public void CancelInvoke(string _methodName) => Runtime.CancelInvoke(this, _methodName);

		public bool IsInvoking(string _methodName) => Runtime.IsInvoking(this, _methodName);

		public static void print(object _message) => Debug.Log(_message);
	}
}
