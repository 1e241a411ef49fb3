// Stand-in for PlayMaker's CallMethod action, written from this project's calls (CallMethodPlus extends it).
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>Calls a method, by name, of a behaviour, with parameters; stores its result. Once, or every frame.</summary>
	[ActionCategory(ActionCategory.ScriptControl)]
	public class CallMethod : FsmStateAction
	{
		public FsmObject behaviour;
		public FsmString methodName;
		public FsmVar[] parameters;
		public FsmVar storeResult;
		public bool everyFrame;

		public override void Reset()
		{
			behaviour = null;
			methodName = null;
			parameters = null;
			storeResult = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoMethodCall();
			if (!everyFrame)
				Finish();
		}

		public override void OnUpdate()
		{
			DoMethodCall();
		}

		private void DoMethodCall()
		{
			UnityEngine.Object target = behaviour != null ? behaviour.Value : null;
			string name = methodName != null ? methodName.Value : null;
			if (target == null || string.IsNullOrEmpty(name))
			{
				Debug.LogError("CallMethod: no behaviour or method name");
				return;
			}

			int count = parameters != null ? parameters.Length : 0;
			object[] args = new object[count];
			for (int i = 0; i < count; i++)
				args[i] = parameters[i] != null ? parameters[i].GetValue() : null;

			MethodInfo method = null;
			foreach (MethodInfo candidate in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (candidate.Name == name && candidate.GetParameters().Length == count)
				{
					method = candidate;
					break;
				}
			}
			if (method == null)
			{
				Debug.LogError("CallMethod: no method '" + name + "' with " + count + " parameters on " + target);
				return;
			}

			object result;
			try
			{
				result = method.Invoke(target, args);
			}
			catch (TargetInvocationException exception)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
				throw;
			}

			if (storeResult != null)
				storeResult.SetValue(result);
		}
	}
}
