// Stand-in for PlayMaker's typed action parameters (FsmBool, FsmInt...), written from this project's calls.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>A parameter of an action: a plain value, or "None" when UseVariable is set without a variable name.</summary>
	public abstract class NamedVariable
	{
		public string Name { get; set; }
		public bool UseVariable { get; set; }

		public bool IsNone
		{
			get { return UseVariable && string.IsNullOrEmpty(Name); }
		}
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }

		public static implicit operator FsmBool(bool _value)
		{
			return new FsmBool { Value = _value };
		}
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }

		public static implicit operator FsmInt(int _value)
		{
			return new FsmInt { Value = _value };
		}
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }

		public static implicit operator FsmFloat(float _value)
		{
			return new FsmFloat { Value = _value };
		}
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; } = string.Empty;

		public static implicit operator FsmString(string _value)
		{
			return new FsmString { Value = _value };
		}
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }

		public static implicit operator FsmGameObject(GameObject _value)
		{
			return new FsmGameObject { Value = _value };
		}
	}

	public class FsmObject : NamedVariable
	{
		public Object Value { get; set; }

		public static implicit operator FsmObject(Object _value)
		{
			return new FsmObject { Value = _value };
		}
	}

	/// <summary>A value of any type (a parameter or result of a called method).</summary>
	public class FsmVar
	{
		private object value;

		public FsmVar()
		{
		}

		public FsmVar(object _value)
		{
			value = _value;
		}

		public object GetValue()
		{
			return value;
		}

		public void SetValue(object _value)
		{
			value = _value;
		}
	}

	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	/// <summary>A GameObject parameter that defaults to the FSM's owner.</summary>
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; } = new FsmGameObject();
	}
}
