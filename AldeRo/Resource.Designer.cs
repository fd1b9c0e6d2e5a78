using _Microsoft.Android.Resource.Designer;

namespace AldeRo {
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
		public Resource ()
		{}
	}
}
