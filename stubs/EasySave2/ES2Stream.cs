// Stand-in for Easy Save 2's ES2Stream: the bytes a writer has written so far.
using System.IO;

public class ES2Stream
{
	private readonly MemoryStream m_memory;

	internal ES2Stream(MemoryStream _memory)
	{
		m_memory = _memory;
	}

	public byte[] ReadAllBytes()
	{
		return m_memory.ToArray();
	}
}
