/*
 * Map subclass with a public IsMinimap flag that is set on construction and defaults to true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorvaNia.Base.UIControls
{
	public class CustomMap : Map
	{
		public bool IsMinimap;

		public CustomMap(bool isMinimap = true)
		{
			IsMinimap = isMinimap;
		}
	}
}
