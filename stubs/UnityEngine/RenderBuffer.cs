// Stand-in for Unity's RenderBuffer, written from this project's calls.
namespace UnityEngine
{
	// The colour or depth part of a render texture, as handed to Graphics.SetRenderTarget.
	public struct RenderBuffer
	{
		internal readonly RenderTexture owner;
		internal readonly bool isDepth;

		internal RenderBuffer(RenderTexture owner, bool isDepth) { this.owner = owner; this.isDepth = isDepth; }
	}
}
