// Stand-in for Unity's ComputeShader, written from this project's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	// A compute shader's kernels and the values set for them; Dispatch runs nothing (there is no GPU).
	public class ComputeShader : Object
	{
		private readonly List<string> m_Kernels = new List<string>();
		private readonly ShaderPropertySheet m_Values = new ShaderPropertySheet();
		private readonly Dictionary<(int, int), Texture> m_KernelTextures = new Dictionary<(int, int), Texture>();

		// The thread group size every kernel declares; with no shader source it is one thread.
		public uint threadGroupSizeX = 1, threadGroupSizeY = 1, threadGroupSizeZ = 1;

		public int FindKernel(string name)
		{
			int index = m_Kernels.IndexOf(name);
			if (index < 0)
			{
				m_Kernels.Add(name);
				index = m_Kernels.Count - 1;
			}
			return index;
		}

		public void SetInt(string name, int value) => m_Values.SetInt(Shader.PropertyToID(name), value);
		public void SetTexture(int kernelIndex, string name, Texture texture) => m_KernelTextures[(kernelIndex, Shader.PropertyToID(name))] = texture;

		public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
		{
			x = threadGroupSizeX;
			y = threadGroupSizeY;
			z = threadGroupSizeZ;
		}

		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
	}
}
