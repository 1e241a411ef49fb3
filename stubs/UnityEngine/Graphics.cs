// Stand-in for Unity's Graphics, written from this project's calls.
namespace UnityEngine
{
	// Nothing is drawn: a blit or a render target change only leaves the target active, as Unity does.
	public static class Graphics
	{
		public static RenderBuffer[] activeColorBuffers { get; private set; } = new RenderBuffer[0];
		public static RenderBuffer activeDepthBuffer { get; private set; }

		public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
		public static void Blit(Texture source, RenderTexture dest, Material mat) => RenderTexture.active = dest;
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => RenderTexture.active = dest;
		public static void Blit(Texture source, Material mat) => RenderTexture.active = null;
		public static void Blit(Texture source, Material mat, int pass) => RenderTexture.active = null;

		public static void SetRenderTarget(RenderTexture rt) => SetRenderTarget(rt == null ? new RenderBuffer[0] : new[] { rt.colorBuffer }, rt == null ? default : rt.depthBuffer);

		public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) => SetRenderTarget(new[] { colorBuffer }, depthBuffer);

		public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer)
		{
			activeColorBuffers = (RenderBuffer[])colorBuffers.Clone();
			activeDepthBuffer = depthBuffer;
			RenderTexture.active = colorBuffers.Length > 0 ? colorBuffers[0].owner : null;
		}
	}
}
