// Stand-in for PlayMaker's action attributes and categories, written from this project's calls.
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Only three categories exist in this stub; PlayMaker's enum has many more.
	/// </summary>
	public enum ActionCategory
	{
		Animator,
		Scene,
		ScriptControl
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public string Category { get; private set; }

		public ActionCategoryAttribute(ActionCategory _category)
		{
			Category = _category.ToString();
		}

		public ActionCategoryAttribute(string _category)
		{
			Category = _category;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public Type Type { get; private set; }

		public CheckForComponentAttribute(Type _type)
		{
			Type = _type;
		}
	}
}
