// Stand-in for Unity's TextAsset (the text of a file of the game's resources), written from this project's calls.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string _text)
		{
			m_bytes = Encoding.UTF8.GetBytes(_text ?? "");
		}

		internal TextAsset(byte[] _bytes)
		{
			m_bytes = _bytes;
		}

		public string text => Encoding.UTF8.GetString(m_bytes);

		public byte[] bytes => (byte[])m_bytes.Clone();

		public override string ToString() => text;
	}
}
