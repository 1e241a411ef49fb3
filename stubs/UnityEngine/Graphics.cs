// Stand-in for Unity's Graphics, written from this project's calls.
namespace UnityEngine
{
	// Nothing is drawn: a blit or a render target change only leaves the target active, as Unity does.
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
		public static void Blit(Texture source, RenderTexture dest, Material mat) => RenderTexture.active = dest;
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => RenderTexture.active = dest;

		// Without a target, the blit goes to the screen.
		public static void Blit(Texture source, Material mat, int pass) => RenderTexture.active = null;

		public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer)
			=> RenderTexture.active = colorBuffers.Length > 0 ? colorBuffers[0].owner : depthBuffer.owner;
	}
}
