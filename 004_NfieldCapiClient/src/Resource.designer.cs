#pragma warning disable 1591

namespace Nfield.Capi.Client {
	
	
	/// <summary>
	/// This is the class that contains all the various resources in your application. You can access
	/// this class from your normal code, and use it to fetch resources from your project (ie. string names,
	/// layouts, controls, etc.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
