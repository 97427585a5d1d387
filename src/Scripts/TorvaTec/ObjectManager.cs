/*
 * Holds the scene's spawn pools and a standard NodeData, reached through the static Instance.
 */
using PathologicalGames;
using UnityEngine;

namespace TorvaTec
{
	public class ObjectManager : MonoBehaviour
	{
		#region ------------ instance -------------

		private static ObjectManager m_instance;

		public static ObjectManager Instance
		{
			get
			{
				// Looked up on first use and cached; while none exists it stays null, so each call
				// searches again.
				if( m_instance == null )
					m_instance = FindObjectOfType<ObjectManager>();

				return m_instance;
			}
		}

		#endregion

		#region ------------ Monobehaviour -------------

		public SpawnPool NodePool;
		public SpawnPool UIPool;
		public SpawnPool VirusPool;
		public SpawnPool ConnectionPool;
		public SpawnPool LineDataPool;

		public NodeData StandardNodeData;

		#endregion
	}
}
