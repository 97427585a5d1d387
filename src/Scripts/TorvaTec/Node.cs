/*
 * Base component for playfield nodes. InitDataObject loads either the barrier or the base NodeData
 * prefab from Resources as a child, and InitUi spawns a pooled CityUI under the node. Destroy
 * returns the node and its UI to their pools and destroys the data object. Selection calls go
 * straight to NodeUI.
 */
using LORVIVIOLib.utility;
using UnityEngine;

namespace TorvaTec
{
	public class Node : MonoBehaviour
	{
		#region ------------ Monobehaviour -------------

		public NodeConnectionHandler ConnectionHandler;

		public NodeUI NodeUI;


		#endregion

		public float X
		{
			get
			{
				return transform.position.x;
			}
		}
		public float Z
		{
			get
			{
				return transform.position.z;
			}
		}

		public Vector3 Position
		{
			get
			{
				return transform.position;
			}
		}

		public bool Ready {get;set;}
		
		public NodeData Data { get; set; }

		protected void InitDataObject( bool _barrier )
		{
			var assetPath = "Playfield/Data/NodeData_";
			// The resource is "NodeData_Barrier" or "NodeData_Base" under Playfield/Data, chosen
			// by _barrier.
			Data = Utils.InstantiateFromResource<NodeData>( _barrier ? assetPath + "Barrier" : assetPath + "Base",  transform );
			Data.Node = this;
			Ready = false;
		
			if( Data == null )
				throw new System.ApplicationException( "data not properly initalized!" );
		}



		protected void InitUi()
		{
			// The UI object comes from a pool, so its state is reset through NodeUI.Init and the
			// grey label color set below.
			Transform uiObject = ObjectManager.Instance.UIPool.Spawn( "CityUI" );
			uiObject.SetParent( transform );

			uiObject.transform.localPosition = Vector3.zero;

			NodeUI = uiObject.GetComponentInChildren<NodeUI>();
			NodeUI.Init( this );
			
			NodeUI.Label.color = Color.grey;
		}

		public virtual void Destroy()
		{
			NodeUI.Destroy();
			
			ObjectManager.Instance.NodePool.Despawn( transform );
			ObjectManager.Instance.UIPool.Despawn( NodeUI.transform );
			
			// Unity's bool conversion also treats an already destroyed Data object as absent.
			if( !Data )
				return;

			Destroy( Data.gameObject );
			Data = null;
		}
		
		public void Select( bool _select )
		{
			// The one-argument overload highlights in white.
			NodeUI.Select( _select, UnityEngine.Color.white );
		}

		public void Select( bool _select, Color _color )
		{
			NodeUI.Select( _select, _color );
		}

		public bool IsSelected()
		{
			return NodeUI.IsSelected();
		}
	}
}
