/*
 * A value type pairing a category, a display name and an action with the keys that trigger it, and
 * formatting those keys as text.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Events;
using Random = System.Random;

namespace CryingSuns
{
	public struct Shortcut
	{
		/// <summary>
		/// Matches a " + " separator left just before a closing bracket at the end, so the
		/// description ends in "]". ToString does not apply it.
		/// </summary>
		static Regex removeLastPlusRegex = new Regex(@"\s+\+\s+\]$");

		public KeyCode[]      keyCodes;
		public string         name;
		public UnityAction    action;
		public string         category;

		public Shortcut(string _category, string _name, UnityAction _action,  params KeyCode[] _keyCodes)
		{
			keyCodes = _keyCodes;
			name = _name;
			action = _action;
			category= _category;
		}
		
		public string ShortCutDescription
		{
			get
			{
				string result = keyCodes.EToReadableString(false, " + ", null);
				result = removeLastPlusRegex.Replace(result, "]");
				return result;
			}
		}
		
		public override string ToString()
		{
			return name + " :\t\t" + keyCodes.EToReadableString(false, " + ", null);
		}
	}
}
