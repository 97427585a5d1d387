// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: checks a receipt's signature (HMAC keyed by the tangle data) and bundle id.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public class CrossPlatformValidator
	{
		#region private variables
		private readonly byte[] m_googleTangle;
		private readonly string m_bundleId;
		#endregion

		/// <summary>
		/// The Apple root certificate is ignored and the Google key bytes become an HMAC secret
		/// rather than the RSA public key Unity IAP verifies with, so only receipts from FakeStore
		/// pass.
		/// </summary>
		public CrossPlatformValidator(byte[] _googlePublicKey, byte[] _appleRootCert, string _bundleId)
		{
			m_googleTangle = _googlePublicKey;
			m_bundleId = _bundleId;
		}

		#region public methods
		public IPurchaseReceipt[] Validate(string _unityIAPReceipt)
		{
			try
			{
				using (JsonDocument receipt = JsonDocument.Parse(_unityIAPReceipt))
				{
					string store = receipt.RootElement.GetProperty("Store").GetString();
					if (store != "GooglePlay")
					{
						throw new IAPSecurityException("Receipts of store " + store + " are not issued here");
					}
					using (JsonDocument payload = JsonDocument.Parse(receipt.RootElement.GetProperty("Payload").GetString()))
					{
						string json = payload.RootElement.GetProperty("json").GetString();
						byte[] signature = Convert.FromBase64String(payload.RootElement.GetProperty("signature").GetString());
						if (!CryptographicOperations.FixedTimeEquals(signature, Convert.FromBase64String(Sign(m_googleTangle, json))))
						{
							throw new IAPSecurityException("Invalid signature");
						}
						using (JsonDocument purchase = JsonDocument.Parse(json))
						{
							JsonElement data = purchase.RootElement;
							if (data.GetProperty("packageName").GetString() != m_bundleId)
							{
								throw new IAPSecurityException("Invalid bundle id");
							}
							return new IPurchaseReceipt[]
							{
								new GooglePlayReceipt(data.GetProperty("productId").GetString(), data.GetProperty("orderId").GetString(), data.GetProperty("purchaseToken").GetString())
							};
						}
					}
				}
			}
			catch (Exception exception) when (exception is JsonException || exception is FormatException || exception is InvalidOperationException || exception is System.Collections.Generic.KeyNotFoundException || exception is ArgumentNullException)
			{
				throw new IAPSecurityException("Malformed receipt: " + exception.Message);
			}
		}
		#endregion

		#region internal methods
		internal static string Sign(byte[] _tangle, string _json)
		{
			return Convert.ToBase64String(HMACSHA256.HashData(SHA256.HashData(_tangle), Encoding.UTF8.GetBytes(_json)));
		}
		#endregion
	}
}
