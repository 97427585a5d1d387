// Stand-in for Anti-Cheat Toolkit's CodeStage.AntiCheat.ObscuredTypes: a float kept XOR-obscured (its bits held as an ObscuredInt).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredFloat
	{
		private ObscuredInt m_bits;

		public override string ToString()
		{
			return ((float)this).ToString();
		}

		public static implicit operator ObscuredFloat(float _value)
		{
			return new ObscuredFloat { m_bits = BitConverter.SingleToInt32Bits(_value) };
		}

		public static implicit operator float(ObscuredFloat _value)
		{
			return BitConverter.Int32BitsToSingle(_value.m_bits);
		}
	}
}
