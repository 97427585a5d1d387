/*
 * Holds one gear category read from a row of fields. ParseData trims each column by its DATA_
 * index and parses the id and the star count as integers, throwing when either is not a whole
 * number or the row is too short.
 */
namespace TorvaTec
{
	public class GearCategoryData
	{
		#region Constants

		private const int DATA_ID = 0;
		private const int DATA_NAME = 1;
		private const int DATA_ICON_NAME = 2;
		private const int DATA_STARS = 3;

		#endregion

		#region Properties

		public int Id { get; private set; }
		public string Name { get; private set; }
		public string IconName { get; private set; }
		public int Stars { get; private set; }

		#endregion

		#region Public Methods

		public void ParseData(string[] _categoryData)
		{
			Id = int.Parse(_categoryData[DATA_ID].Trim());
			Name = _categoryData[DATA_NAME].Trim();
			IconName = _categoryData[DATA_ICON_NAME].Trim();
			Stars = int.Parse(_categoryData[DATA_STARS].Trim());
		}

		#endregion
	}
}
