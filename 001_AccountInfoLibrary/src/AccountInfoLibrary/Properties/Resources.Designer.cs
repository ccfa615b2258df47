namespace AccountInfoLibrary.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal sealed class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AccountInfoLibrary.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static byte[] FFF_Tusj {
			get {
				object obj = ResourceManager.GetObject("FFF_Tusj", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] FFF_Tusj_Bold {
			get {
				object obj = ResourceManager.GetObject("FFF_Tusj_Bold", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static global::System.Drawing.Bitmap SolneLorBlueLogo {
			get {
				object obj = ResourceManager.GetObject("SolneLorBlueLogo", resourceCulture);
				return ((global::System.Drawing.Bitmap)(obj));
			}
		}
	}
}
