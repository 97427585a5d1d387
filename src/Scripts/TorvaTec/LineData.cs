/*
 * Draws one Vectrosity screen-space line from a city, or from a point, to a moving end point. It
 * also tracks which cities can be connected from the start city and toggles their selection
 * highlight. Awake builds the line, and Init resets it and makes it active. Move shifts the end
 * point and redraws. UpdateCityList fills ConnectCityList, and ClearCityList or Kill deselect
 * those cities; Kill also hides the line.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace TorvaTec
{
	public class LineData : MonoBehaviour
	{
		public Camera Camera;
		public Texture LineTexture;
		public Material LineMaterial;


		public City StartCity { get; set; }
		public City EndCity { get; set; }

		public Vector2 Start { get; private set; }
		public Vector2 End { get; private set; }

		public int Thickness { get; private set; }
		public float Alpha { get; private set; }

		public float UpgradeTime { get; private set; }
		public List<City> ConnectCityList { get; private set; }
		public VectorLine Line { get; private set; }

		public void Awake()
		{
			Camera = Camera.main;

			// Start and End are still zero here and the width is 1; Init overwrites the points,
			// color and width, so it has to run after Awake.
			Line = new VectorLine( "line", new List<Vector2>() { Start, End }, 1, LineType.Continuous )
			{
				color = new Color( 1, 1, 1 ),
				texture = LineTexture,
				material = LineMaterial
			}
				;
		}

		public void Init( Vector2 _pos, City _city, int _thickness, Color _color )
		{
			Start = new Vector2();
			End = new Vector2();

			StartCity = _city;
			UpgradeTime = 0.0f;
			EndCity = null;

			// With a city, the line runs from the city's container projected to screen space to
			// _pos; without one, it has zero length at _pos.
			if( _city != null )
			{
				Start = Camera.WorldToScreenPoint( _city.Container.transform.position );
				End = _pos;
			}
			else
			{
				Start = _pos;
				End = _pos;
			}

			Line.points2[ 0 ] = Start;
			Line.points2[ 1 ] = End;

			ConnectCityList = new List<City>();

			Line.color = _color;
			Line.lineWidth = Thickness = _thickness;
			Line.active = true;
		}

		public void UpdateCityList( City _startCity, City _endCity, List<City> _cityList, List<Barrier> _barrierList )
		{
			if( _startCity == null )
			{
				return;
			}

			// Only appends to ConnectCityList. The end city is added when connectable, but its
			// selection is never changed here.
			foreach( City neighbour in _cityList )
			{
				// skip the start city itself
				if( neighbour == _startCity )
					continue;

				// if city is out of the rander range i'll not show it
				if( !NodeConnectionHandler.Connectable( _cityList, _barrierList, _startCity, neighbour ) )
				{
					// if the city is not the end just unselect it
					if( neighbour != _endCity )
						neighbour.Select( false );

					continue;
				}

				ConnectCityList.Add( neighbour );

				if( neighbour != _endCity )
					neighbour.Select( true );
			}
		}

		/// <summary>
		/// Linear search by reference through the current list.
		/// </summary>
		public bool IsInConnectionList( City _city )
		{
			foreach( City city in ConnectCityList )
			{
				if( city == _city )
					return true;
			}

			return false;
		}

		public void ClearCityList()
		{
			foreach( City city in ConnectCityList )
			{
				city.Select( false );
			}

			ConnectCityList.Clear();
		}

		public void Move( Vector3 _pos, Color _color )
		{
			Line.color = _color;

			// The cast keeps only x and y of the passed position.
			var end = (Vector2)_pos;

			Line.points2[ 1 ] = end;

			End = end;

			Line.Draw();
		}

		public void UpdateLineColor( Color _color )
		{
			Line.color = _color;
		}

		public void Kill()
		{
			ClearCityList();

			StartCity = null;
			EndCity = null;

			// The points are zeroed and drawn before the line is deactivated, so no old segment
			// stays on screen.
			Line.points2[ 0 ] = Vector3.zero;
			Line.points2[ 1 ] = Vector3.zero;

			Line.Draw();

			Line.active = false;
		}
	}
}
