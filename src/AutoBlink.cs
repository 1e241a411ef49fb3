/*
 * Blinks every listed T, and optionally matching components on this object and its children,
 * between two colors using ColorBlinker handles. Start gathers the targets and starts blinking; a
 * StartBlinking call made before Start is held until then. StartBlinking wraps all targets in one
 * ColorBlinkHandle_many. With a group key, that handle joins a shared static group whose clock
 * drives every member, so they blink in step. StopBlinking and OnDestroy take the handle out of
 * its group, and the last member to leave shuts the group down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static ColorBlinker;

/// <summary>
/// Add blinking to a list of object automaticaly on start stop on destroy
/// </summary>
public class AutoBlink<T> : MonoBehaviour
{
	/// <summary>
	/// Seconds for one full start-to-end-to-start cycle; passed to each item handle as its
	/// blinkDuration.
	/// </summary>
	[SerializeField]
	[Tooltip( "Duration of one blink" )]
	protected float blinkFrequency = 1f;

	[SerializeField]
	[Tooltip( "-1 for a never stoping blink" )]
	protected float blinkDuration = -1f;

	/// <summary>
	/// The groups dictionary is static per closed generic type, so the same key on AutoBlink of
	/// different T gives separate groups.
	/// </summary>
	[SerializeField, Tooltip( "same key = synchronized blink" )]
	protected string blinkerGoupKey;

	[SerializeField]
	protected Color startColor;

	[SerializeField]
	protected Color endColor;

	[SerializeField]
	protected float blinkStartingDelay = 0;

	[SerializeField]
	protected bool blinkOnAwake = true;

	[SerializeField, Tooltip("Auto register elligible items in child and self")]
	protected bool autoRegister = true;

	[SerializeField]
	protected bool useUnscaledTime = false;

	[SerializeField]
	List< T > objectsToBlink;

	/// <summary>
	/// Records a StartBlinking request made before Start, when autoRegister has not yet added the
	/// child targets.
	/// </summary>
	bool startBlinkingCalledBeforeStart = false;
	bool startCalled = false;
	protected ColorBlinkHandle_many blinkerhandle;

	private void Start()
	{
		startCalled = true;

		if (autoRegister)
		{
			// Appends to any targets set in the inspector; GetComponentsInChildren includes this
			// object itself.
			objectsToBlink.AddRange (GetComponentsInChildren< T > ());
		}
		
		if (blinkOnAwake || startBlinkingCalledBeforeStart)
		{
			StartBlinking ();
		}
	}

	public void ChangeColors( Color _startColor, Color _endColor)
	{
		startColor = _startColor;
		endColor = _endColor;

		// Recolors the existing item handles in place, so their phase carries on without a
		// restart.
		if( blinkerhandle != null)
		{
			for (int i = 0; i < blinkerhandle.GetHandleCount(); i++)
			{
				ColorBlinkHandle handle = blinkerhandle.GetHandle (i);

				handle.colorStart = _startColor;
				handle.colorEnd = _endColor;
			}
		}
	}

	public void ChangeColorsB( Color _startColor, Color _endColor)
	{
		startColor = _startColor;
		endColor = _endColor;

		// _startColor => _endColor => _startColor avec le nv blink 
		if (blinkerhandle != null) 
		{
			// hack to make the whole to restart
			StopBlinking ();
		}

		// Rebuilds all handles with the new colors, so blinking restarts at phase 0 from the new
		// start color.
		StartBlinking (); 
	}

	// static group management
	static Dictionary< string, ColorBlinkHandle_many > blinkerGroupsDict = new Dictionary< string, ColorBlinkHandle_many >();

	public void StartBlinking()
	{
		if (! startCalled)
		{
			startBlinkingCalledBeforeStart = true;
			return;
		}

		// A non-null handle means blinking is already set up, so repeat calls do nothing until
		// StopBlinking clears it.
		if (blinkerhandle == null) {

			blinkerhandle = new ColorBlinkHandle_many ();
			blinkerhandle.useUnscaledTime = useUnscaledTime;

			foreach (T materialToBlink in objectsToBlink)
			{
				AddBlinkObject (materialToBlink);
			}

			if (! string.IsNullOrEmpty(blinkerGoupKey))
			{
				if (blinkerGroupsDict.ContainsKey (blinkerGoupKey))
				{
					// The group writes this handle's Elapsed every frame, so it is in step with
					// the others from its first update.
					blinkerGroupsDict[blinkerGoupKey].addHandle (blinkerhandle);
				}
				else
				{
					ColorBlinkHandle_many newGroup = new ColorBlinkHandle_many ();
					blinkerGroupsDict.Add (blinkerGoupKey, newGroup);
					newGroup.useUnscaledTime = useUnscaledTime;

					newGroup.addHandle (blinkerhandle);
					// Only the group runs a coroutine; in group mode this object's own handle is
					// never started.
					newGroup.startBlink ();
				}
			}
			else
			{
				blinkerhandle.startBlink ();
			}
		}
	}

	void OnDestroy()
	{
		// free blink from group on dst
		if ( blinkerGroupsDict.ContainsKey (blinkerGoupKey))
		{
			blinkerGroupsDict[blinkerGoupKey].removeHandle (blinkerhandle);

			if (blinkerGroupsDict[blinkerGoupKey].isEmpty())
			{
				blinkerGroupsDict[blinkerGoupKey].stopBlink ();
				blinkerGroupsDict[blinkerGoupKey].killBlink ();

				blinkerGroupsDict.Remove (blinkerGoupKey);
			}
		}
		else if ( blinkerhandle != null)
		{
			blinkerhandle.stopBlink ();
			blinkerhandle.killBlink ();
			blinkerhandle = null;
		}
	}

	public void	AddBlinkObject(T _blinkObject)
	{
		// Needs blinkerhandle, so it only works after StartBlinking has built it; the item takes
		// the current colors and timing.
		blinkerhandle.addObjectToBlink( _blinkObject, startColor, endColor, blinkFrequency, blinkDuration).useUnscaledTime = useUnscaledTime;
	}

	public void StopBlinking()
	{
		if ( blinkerGroupsDict.ContainsKey (blinkerGoupKey))
		{
			// When the last member leaves, the group is stopped and dropped, so a later
			// StartBlinking with this key creates a new one.
			blinkerGroupsDict[blinkerGoupKey].removeHandle (blinkerhandle);

			if (blinkerGroupsDict[blinkerGoupKey].isEmpty())
			{
				blinkerGroupsDict[blinkerGoupKey].stopBlink ();
				blinkerGroupsDict[blinkerGoupKey].killBlink ();

				blinkerGroupsDict.Remove (blinkerGoupKey);
			}
		}

		// Cleared so the next StartBlinking builds new handles.
		if ( blinkerhandle != null)
		{
			blinkerhandle.stopBlink ();
			blinkerhandle.killBlink ();
			blinkerhandle = null;
		}
	}
}
