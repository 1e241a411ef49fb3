// Stand-in for Unity's Screen, Resolution and FullScreenMode (a window of a set size), written from this project's calls.
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3,
	}

	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed list, not read from a display as Unity's is.
		/// </summary>
		private static readonly Resolution[] s_resolutions =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
			new Resolution { width = 2560, height = 1440, refreshRate = 60 },
			new Resolution { width = 3840, height = 2160, refreshRate = 60 },
		};

		private static int s_width = 1920;
		private static int s_height = 1080;
		private static FullScreenMode s_mode = FullScreenMode.FullScreenWindow;

		public static int width => s_width;

		public static int height => s_height;

		// The display's own mode: the largest one offered.
		public static Resolution currentResolution => s_resolutions[s_resolutions.Length - 1];

		public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();

		public static FullScreenMode fullScreenMode
		{
			get => s_mode;
			set => s_mode = value;
		}

		public static bool fullScreen
		{
			get => s_mode != FullScreenMode.Windowed;
			set => s_mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
		}

		/// <summary>
		/// Width and height change at once here, while Unity applies a new resolution only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int _width, int _height, bool _fullscreen)
		{
			s_width = _width;
			s_height = _height;
			fullScreen = _fullscreen;
		}

		public static void SetResolution(int _width, int _height, FullScreenMode _mode)
		{
			s_width = _width;
			s_height = _height;
			s_mode = _mode;
		}
	}
}
