// Stand-in for Anti-Cheat Toolkit's CodeStage.AntiCheat.ObscuredTypes: a float kept XOR-obscured (on its bits) with a crypto key.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredFloat
	{
		#region private variables
		private const int CHECK_SALT = 0x27D4EB2D;

		private int m_cryptoKey;
		private int m_hiddenValue;
		private int m_checkValue;
		private bool m_inited;
		#endregion

		private ObscuredFloat(float _value)
		{
			int bits = BitConverter.SingleToInt32Bits(_value);
			m_cryptoKey = ObscuredInt.NewCryptoKey();
			m_hiddenValue = bits ^ m_cryptoKey;
			m_checkValue = ~bits ^ CHECK_SALT;
			m_inited = true;
		}

		#region public methods
		// Test hook: alters the hidden value behind the type's back, as a memory editor would; the check copy stays.
		public void Tamper(float _value)
		{
			if (!m_inited)
			{
				this = new ObscuredFloat(0f);
			}
			m_hiddenValue = BitConverter.SingleToInt32Bits(_value) ^ m_cryptoKey;
		}

		public override string ToString()
		{
			return Decrypt().ToString();
		}

		public static implicit operator ObscuredFloat(float _value)
		{
			return new ObscuredFloat(_value);
		}

		public static implicit operator float(ObscuredFloat _value)
		{
			return _value.Decrypt();
		}
		#endregion

		#region private methods
		private float Decrypt()
		{
			int bits = m_hiddenValue ^ m_cryptoKey;
			if (m_inited && (~bits ^ CHECK_SALT) != m_checkValue)
			{
				ObscuredCheatingDetector.ReportTampering();
			}
			return BitConverter.Int32BitsToSingle(bits);
		}
		#endregion
	}
}
