// Stand-in for Anti-Cheat Toolkit's CodeStage.AntiCheat.ObscuredTypes: an int kept XOR-obscured with a crypto key.
using System;
using CodeStage.AntiCheat.Detectors;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		#region private variables
		private const int CHECK_SALT = 0x5BD1E995;
		private static readonly Random m_random = new Random();

		private int m_cryptoKey;
		private int m_hiddenValue;
		private int m_checkValue;
		private bool m_inited;
		#endregion

		private ObscuredInt(int _value)
		{
			m_cryptoKey = NewCryptoKey();
			m_hiddenValue = _value ^ m_cryptoKey;
			m_checkValue = ~_value ^ CHECK_SALT;
			m_inited = true;
		}

		#region public methods
		public void RandomizeCryptoKey()
		{
			int value = Decrypt();
			m_cryptoKey = NewCryptoKey();
			m_hiddenValue = value ^ m_cryptoKey;
		}

		// Test hook: alters the hidden value behind the type's back, as a memory editor would; the check copy stays.
		public void Tamper(int _value)
		{
			if (!m_inited)
			{
				this = new ObscuredInt(0);
			}
			m_hiddenValue = _value ^ m_cryptoKey;
		}

		public override string ToString()
		{
			return Decrypt().ToString();
		}

		public static implicit operator ObscuredInt(int _value)
		{
			return new ObscuredInt(_value);
		}

		public static implicit operator int(ObscuredInt _value)
		{
			return _value.Decrypt();
		}

		public static ObscuredInt operator ++(ObscuredInt _value)
		{
			return new ObscuredInt(_value.Decrypt() + 1);
		}
		#endregion

		#region private methods
		private static int NewCryptoKey()
		{
			lock (m_random)
			{
				return m_random.Next(1, int.MaxValue);
			}
		}

		private int Decrypt()
		{
			int value = m_hiddenValue ^ m_cryptoKey;
			if (m_inited && (~value ^ CHECK_SALT) != m_checkValue)
			{
				ObscuredCheatingDetector.ReportTampering();
			}
			return value;
		}
		#endregion
	}
}
