/*
 * Drives color blinking for materials, sprite renderers and UI graphics by lerping each target
 * between two colors on a smoothed back-and-forth curve. Each ColorBlinkHandle builds a coroutine
 * enumerator when it is constructed and binds it to itself through a weak reference. startBlink
 * runs that enumerator on the single ColorBlinker component, which get finds or adds to a camera's
 * object. Each frame the coroutine advances the handle's Elapsed and passes getColor to the
 * abstract set. ColorBlinkHandle_many passes both steps on to its child handles, so the children
 * share one clock. Stops requested through killBlink are queued and carried out in the manager's
 * next Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Assertions;


/// <summary>
/// Color blinker.
/// </summary>
public class ColorBlinker : MonoBehaviour
{
	#region Static
	/// <summary>
	/// Cached manager; Unity's bool conversion treats a destroyed component as missing, so get
	/// searches again once it is destroyed.
	/// </summary>
	static ColorBlinker singleton;

	/// <summary>
	/// With _b_find false this only returns the cached instance, possibly null, and never searches
	/// or creates one. Otherwise it looks for an existing ColorBlinker, then adds one to the object
	/// of the first Camera found.
	/// </summary>
	public static ColorBlinker get ( bool _b_find = true )
	{
		if (!singleton && _b_find)
		{
			singleton = GameObject.FindObjectOfType< ColorBlinker >();

		}

		if (!singleton && _b_find)
		{
			singleton = GameObject.FindObjectOfType< Camera >().gameObject.AddComponent< ColorBlinker > ();
		}

		return singleton;
	}

	/// <summary>
	/// Picks the handle type from the object's runtime type in this order: Material,
	/// SpriteRenderer, then any other Graphic, so Image and Text also get a graphic handle here.
	/// Other types fail the assertion and return null. The handle is built but not started.
	/// </summary>
	public static ColorBlinkHandle	CreateBlinker< T >( T _blinkObject, Color _c_colorStart, Color _c_colorEnd, float _f_blinkDuration = 1, float _f_duration = -1)
	{
		ColorBlinkHandle handle = null;

		// material object
		if (_blinkObject is Material)
		{
			handle = new ColorBlinkHandle_mat(_c_colorStart, _c_colorEnd, _blinkObject as Material, _f_blinkDuration, _f_duration);
		}
		// sprite object
		else if ( _blinkObject is SpriteRenderer)
		{
			handle = new ColorBlinkHandle_sprite(_c_colorStart, _c_colorEnd, (_blinkObject as SpriteRenderer), _f_blinkDuration, _f_duration);
		}
		else if ( _blinkObject is Graphic)
		{
			handle = new ColorBlinkHandle_graphic(_c_colorStart, _c_colorEnd, (_blinkObject as Graphic), _f_blinkDuration, _f_duration);
		}
		else // unknown
		{
			Assert.IsTrue (false, "Unknown thing to blink");
		}

		return handle;
	}

	/// <summary>
	/// Blink the specified _material, _c_colorStart, _c_colorEnd, _f_blinkDuration and _f_duration.
	/// </summary>
	/// <param name="_renderer">Renderer.</param>
	/// <param name="_c_colorStart">C color start.</param>
	/// <param name="_c_colorEnd">C color end.</param>
	/// <param name="_f_blinkDuration">F blink duration.</param>
	/// <param name="_f_duration">F duration.</param>
	public static ColorBlinkHandle	blink<T>( T _renderer, Color _c_colorStart, Color _c_colorEnd, float _f_blinkDuration = 1f, float _f_duration = -1)
	{
		ColorBlinkHandle ret = CreateBlinker (_renderer, _c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration);

		// Unlike CreateBlinker, the handle is started here, so the target starts changing color at
		// once.
		ret.startBlink ();

		return ret;
	}

	/// <summary>
	/// Blink the specified _meshes, _c_colorStart, _c_colorEnd, _f_blinkDuration and _f_duration.
	/// </summary>
	/// <param name="_meshes">Meshes.</param>
	/// <param name="_c_colorStart">C color start.</param>
	/// <param name="_c_colorEnd">C color end.</param>
	/// <param name="_f_blinkDuration">F blink duration.</param>
	/// <param name="_f_duration">F duration.</param>
	public static ColorBlinkHandle	blink( GameObject[] _meshes, Color _c_colorStart, Color _c_colorEnd, float _f_blinkDuration = 1f, float _f_duration = -1)
	{
		// The group's own black colors never reach the meshes, because its set asks each child for
		// its own color; the group only supplies the shared clock.
		ColorBlinkHandle_many ret = new ColorBlinkHandle_many ();

		for ( int i = 0; i < _meshes.Length; i++)
		{
			// Each GameObject must carry a MeshRenderer; its material is the object that gets
			// recolored.
			ret.addHandle (new ColorBlinkHandle_mat (_c_colorStart, _c_colorEnd, _meshes[i].GetComponent<MeshRenderer> ().material, _f_blinkDuration, _f_duration));
		}

		ret.startBlink ();

		return ret;
	}
	#endregion


	#region Object/Manager
	/// <summary>
	/// Handles whose stop was requested through killBlink, waiting to be processed in Update.
	/// </summary>
	List< ColorBlinkHandle > ml_blinkToStop = new List< ColorBlinkHandle >( );

	/// <summary>
	/// Stops the blink.
	/// </summary>
	/// <param name="_blink">Blink.</param>
	public	void stopBlink( ColorBlinkHandle _blink )
	{
		// Only queues the handle; the actual stopBlink happens in the next Update.
		ml_blinkToStop.Add (_blink);
	}

	/// <summary>
	/// Blink the specified _weakRef.
	/// </summary>
	/// <param name="_weakRef">Weak reference.</param>
	IEnumerator _blink( System.WeakReference _weakRef )
	{
		bool	infinitely = true;

		float	elapsed = 0;
		float	duration = 0;

		// The target is read from the weak reference once, when the coroutine first runs, and is
		// then held in this local.
		ColorBlinkHandle	handle = _weakRef.Target as ColorBlinkHandle;

		do {

			handle.running = true;

			handle.update ();

			elapsed = handle.Elapsed;
			duration = handle.duration;

			// A duration of exactly -1 means blink forever; otherwise the loop ends once Elapsed
			// reaches duration. For example, duration 3 at 60 frames per second ends after about
			// 180 updates.
			infinitely = handle.duration == -1;

			// Yielding null resumes on the next frame, so update runs once per frame.
			yield return null;
		} while ( infinitely || elapsed < duration );

		// Reached only for finite durations; the target keeps its last color and is not reset to
		// colorStart.
		handle.running = false;
	}

	private void Update()
	{
		if ( ml_blinkToStop.Count > 0 )
		{
			// Drained from the front so each queued handle is stopped once; null entries are
			// skipped.
			while ( ml_blinkToStop.Count > 0 )
			{
				ColorBlinkHandle	blink = ml_blinkToStop[0];

				ml_blinkToStop.RemoveAt(0);

				if ( blink != null )
				{
					blink.stopBlink();
				}
			}
		}
	}
#endregion

	#region BlinkerHandle
	/// <summary>
	/// Base for every blink target. It holds the two colors, blinkDuration (seconds to go from
	/// start to end and back), the total duration (-1 for endless) and the clock Elapsed.
	/// Subclasses only define set, which writes a color to their target.
	/// </summary>
	public abstract class ColorBlinkHandle
	{
		/// <summary>
		/// Created once in the constructor; startBlink and stopBlink start and stop this same
		/// enumerator.
		/// </summary>
		public	System.Collections.IEnumerator	blinker;
		public Color	colorStart;
		public Color	colorEnd;
		public bool	useUnscaledTime = false;

		protected float	elapsed;
		public	float	duration;
		public	float	blinkDuration;
		/// <summary>
		/// True while the coroutine is active; startBlink checks it so the enumerator is not
		/// started twice.
		/// </summary>
		public	bool	running = false;

		public abstract void set( Color _c );

		public virtual float Elapsed
		{
			get
			{
				return elapsed;
			}

			set
			{
				elapsed = value;
			}
		}

		public ColorBlinkHandle( Color _c_colorStart, Color _c_colorEnd, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0 )
		{
			duration = _f_duration;
			colorStart = _c_colorStart;
			colorEnd = _c_colorEnd;
			Elapsed = _f_elapsed;
			blinkDuration = _f_blinkDuration;
			// Only creates the enumerator; the body of _blink does not run until startBlink hands
			// it to StartCoroutine. Calling get() here may find or add the manager.
			blinker = ColorBlinker.get().	_blink( new System.WeakReference( this ));
		}

		~ColorBlinkHandle()
		{
			// Finalizer path: if the handle is still running, a stop is queued on the manager
			// instead of being done here.
			killBlink();
		}

		public void killBlink()
		{
			// Nothing is queued for a handle that is not running, and get(false) means no manager
			// is created here.
			if ( running )
			{
				ColorBlinker inst = ColorBlinker.get( false );

				if ( inst )
				{
					inst.stopBlink( this );
				}
			}
		}

		public Color getColor ()
		{
			// Maps Elapsed onto a triangle wave, one half-cycle per blinkDuration/2. With
			// blinkDuration 1, Elapsed 0.2 gives phase 0.4 (even half, rising). Elapsed 0.7 gives
			// 1.4; its integer part 1 is odd, so the phase becomes 1 - 0.4 = 0.6 (falling).
			float	phase = Elapsed / (blinkDuration / 2f);
			int		positive = (int)phase;

			phase -= positive;

			if (positive % 2 == 1)
			{
				phase = 1 - phase;
			}

			// Smootherstep 6t^5 - 15t^4 + 10t^3 keeps 0, 0.5 and 1 fixed but eases in and out, so
			// the color lingers near each end; 0.4 maps to about 0.317.
			phase = phase * phase * phase * (phase * (6.0f * phase - 15.0f) + 10.0f);

			return Color.Lerp (colorStart, colorEnd, phase);
		}

		public virtual	void	update()
		{
			float delta = Time.deltaTime;

			// Unscaled time keeps the blink running while Time.timeScale is 0.
			if (useUnscaledTime)
			{
				delta = Time.unscaledDeltaTime;
			}

			// Elapsed is never wrapped; getColor works out the phase from the raw value.
			Elapsed += delta;

			set( getColor() );
		}

		public virtual ColorBlinkHandle startBlink()
		{
			// Guards against starting the same coroutine twice on the manager.
			if (!running)
			{
				get ().StartCoroutine (blinker);
			}

			running = true;

			return this;
		}

		public virtual ColorBlinkHandle stopBlink()
		{
			// get(false) so stopping never creates a manager.
			ColorBlinker inst = get (false);

			if (inst)
			{
				inst.StopCoroutine (blinker);
			}

			// Resetting to 0 and then applying getColor leaves the target at colorStart, because
			// phase 0 lerps to the start color.
			Elapsed = 0;

			set (getColor ());

			running = false;

			return this;
		}
	}

	// black color blinkerhandle
	public class ColorBlinkHandle_many : ColorBlinkHandle
	{
		/// <summary>
		/// Child handles driven by this group's clock.
		/// </summary>
		List< ColorBlinkHandle > ml_handles = new List< ColorBlinkHandle > ();
		private bool mb_;
		bool mb_started = false;

		/// <summary>
		/// Only the setter is overridden, so reads still return the base field. Update's Elapsed +=
		/// delta therefore copies the group's new time into every child, which keeps them in sync.
		/// </summary>
		public override float Elapsed
		{
			set
			{
				elapsed = value;
				foreach (ColorBlinkHandle handle in ml_handles)
				{
					handle.Elapsed = elapsed;
				}
			}
		}

		/// <summary>
		/// The black colors are never shown, because set ignores its argument; -1 makes the group
		/// run until it is stopped.
		/// </summary>
		public ColorBlinkHandle_many() : base(Color.black, Color.black, 1f, -1f, 0 )
		{
		}

		// utils
		public bool isEmpty ()
		{
			return ml_handles.Count == 0;
		}

		/// <summary>
		/// Ignores _c: each child works out its own color from its own colors and cycle length, at
		/// the Elapsed the group just gave it.
		/// </summary>
		public override void set (Color _c)
		{
			foreach (ColorBlinkHandle handle in ml_handles)
			{
				handle.set (handle.getColor ());
			}
		}

		public void blinkThis( Image _image)
		{
			if (!isBlinkingThis (_image))
			{
				// The new handle copies the group's colors, cycle length, duration and current
				// Elapsed, so it joins in phase; an image already in the group is not added again.
				var handle = new ColorBlinkHandle_image (colorStart, colorEnd, _image, blinkDuration, duration, Elapsed);
				addHandle (handle);
			}
		}

		public void blinkThis( SpriteRenderer _renderer)
		{
			if( ! isBlinkingThis (_renderer))
			{
				var handle = new ColorBlinkHandle_sprite (colorStart, colorEnd, _renderer, blinkDuration, duration, Elapsed);
				addHandle (handle);
			}
		}

		public void unBlinkThis( SpriteRenderer _renderer)
		{
			for (int i = 0; i < ml_handles.Count; i++)
			{
				if (ml_handles [i] is ColorBlinkHandle_sprite && ((ColorBlinkHandle_sprite)ml_handles [i]).m_renderer == _renderer)
				{
					removeHandle (ml_handles [i]);
					// Removal shifts later entries left, so the index steps back to test the
					// element that moved into this slot; every matching handle is removed.
					i--; // will increment
				}
			}
		}

		public bool isBlinkingThis( Image _image)
		{
			for (int i = 0; i < ml_handles.Count; i++)
			{
				if (ml_handles [i] is ColorBlinkHandle_image && ((ColorBlinkHandle_image)ml_handles [i]).m_image == _image)
				{
					return true;
				}
			}
			
			return false;
		}

		public bool isBlinkingThis( SpriteRenderer _renderer)
		{
			for (int i = 0; i < ml_handles.Count; i++)
			{
				if (ml_handles [i] is ColorBlinkHandle_sprite && ((ColorBlinkHandle_sprite)ml_handles [i]).m_renderer == _renderer)
				{
					return true;
				}
			}

			return false;
		}

		public void addHandle(ColorBlinkHandle _handle)
		{
			ml_handles.Add (_handle);
		}

		public int GetHandleCount()
		{
			return ml_handles.Count;
		}

		public ColorBlinkHandle GetHandle( int _index)
		{
			return ml_handles [_index];
		}

		public ColorBlinkHandle addObjectToBlink< T >( T _blinkObject, Color _c_colorStart, Color _c_colorEnd, float _f_blinkDuration = 1, float _f_duration = -1)
		{
			// No duplicate check, unlike blinkThis; types map to handles as in CreateBlinker.
			ColorBlinkHandle handle = CreateBlinker (_blinkObject, _c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration);

			ml_handles.Add (handle);

			return handle;
		}

		public	void	removeHandle(ColorBlinkHandle _handle)
		{
			// Removes the first matching reference only; the removed handle is not stopped.
			ml_handles.Remove (_handle);
		}

		public override string ToString ()
		{
			string ret = "ColorBlink[ ";
			if (ml_handles.Count > 0)
			{
				for (int i = 0; i < ml_handles.Count; i++)
				{
					ret += ml_handles [i].ToString () + " ,";
				}

				// Drops the trailing " ,": with children A and B, "ColorBlink[ A ,B ," becomes
				// "ColorBlink[ A ,B" before " ]" is added.
				ret = ret.Substring (0, ret.Length - 2);
			}
			else
			{
				ret += "empty";
			}

			ret += " ]";

			return ret;
		}
	}

	//
	// type implementation section
	//
	public class ColorBlinkHandle_image : ColorBlinkHandle
	{
		public Image	m_image;

		public ColorBlinkHandle_image(Color _c_colorStart, Color _c_colorEnd, Image _image, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0) : base( _c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration, _f_elapsed )
		{
			m_image = _image;
		}

		public override void set(Color _c)
		{
			// Unity's bool conversion is false for a destroyed Image, so a target destroyed
			// mid-blink is skipped.
			if ( m_image )
			{
				m_image.color = _c;
			}
		}

		public override string ToString ()
		{
			return "ColorBlinkImage(" + m_image.name + ")";
		}
	}

	public class ColorBlinkHandle_sprite : ColorBlinkHandle
	{
		public SpriteRenderer	m_renderer;

		public ColorBlinkHandle_sprite(Color _c_colorStart, Color _c_colorEnd, SpriteRenderer _renderer, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0) : base(_c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration, _f_elapsed)
		{
			m_renderer = _renderer;
		}

		public override void set(Color _c)
		{
			// Same destroyed-object check as the image handle.
			if ( m_renderer )
			{
				m_renderer.color = _c;
			}
		}

		public override string ToString ()
		{
			return "ColorBlinkSptrite(" + m_renderer.name + ")";
		}
	}

	public class ColorBlinkHandle_graphic : ColorBlinkHandle
	{
		public Graphic	m_renderer;

		public ColorBlinkHandle_graphic(Color _c_colorStart, Color _c_colorEnd, Graphic _renderer, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0) : base(_c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration, _f_elapsed)
		{
			m_renderer = _renderer;
		}

		public override void set(Color _c)
		{
			m_renderer.color = _c;
		}

		public override string ToString ()
		{
			return "ColorBlinkGraphic(" + m_renderer.name + ")";
		}
	}
	public class ColorBlinkHandle_text : ColorBlinkHandle
	{
		public Text	m_text;

		public ColorBlinkHandle_text(Color _c_colorStart, Color _c_colorEnd, Text _text, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0) : base(_c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration, _f_elapsed )
		{
			m_text = _text;
		}

		public override void set(Color _c)
		{
			m_text.color = _c;
		}

		public override string ToString ()
		{
			return "ColorBlinkText(" + m_text.name + ")";
		}
	}

	public class ColorBlinkHandle_mat : ColorBlinkHandle
	{
		public Material m_mat;

		public ColorBlinkHandle_mat( Color _c_colorStart, Color _c_colorEnd, Material _mat, float _f_blinkDuration = 1f, float _f_duration = -1, float _f_elapsed = 0) : base( _c_colorStart, _c_colorEnd, _f_blinkDuration, _f_duration, _f_elapsed )
		{
			m_mat = _mat;
		}

		public override void set (Color _c)
		{
			m_mat.color = _c;
		}

		public override string ToString ()
		{
			return "ColorBlinkMat(" + m_mat.name + ")";
		}
	}
	#endregion
}
