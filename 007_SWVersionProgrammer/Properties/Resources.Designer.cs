namespace SW_Version_Programmer.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("SW_Version_Programmer.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Drawing.Bitmap V_button
		{
			get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("V_button"))); }
		}

		internal static global::System.Drawing.Bitmap V_mouse_over
		{
			get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("V_mouse_over"))); }
		}
	}
}
