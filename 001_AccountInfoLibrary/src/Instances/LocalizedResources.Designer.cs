namespace Instances
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal sealed class LocalizedResources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal LocalizedResources()
		{
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(EmbeddedStringReader.ReadString(1922), typeof(LocalizedResources).Assembly);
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
		
		internal static byte[] Bariol_Bold {
			get {
				object obj = ResourceManager.GetObject(EmbeddedStringReader.ReadString(1993), resourceCulture);
				return ((byte[])(obj));
			}
		}
		
		internal static byte[] Bariol_Light {
			get {
				object obj = ResourceManager.GetObject(EmbeddedStringReader.ReadString(2016), resourceCulture);
				return ((byte[])(obj));
			}
		}
		
		internal static byte[] Bariol_Regular {
			get {
				object obj = ResourceManager.GetObject(EmbeddedStringReader.ReadString(2041), resourceCulture);
				return ((byte[])(obj));
			}
		}
		
		internal static byte[] Bariol_Thin {
			get {
				object obj = ResourceManager.GetObject(EmbeddedStringReader.ReadString(2070), resourceCulture);
				return ((byte[])(obj));
			}
		}
		
		internal static global::System.Drawing.Bitmap CP2020_Smiley_WHITE {
			get {
				object obj = ResourceManager.GetObject(EmbeddedStringReader.ReadString(2093), resourceCulture);
				return ((global::System.Drawing.Bitmap)(obj));
			}
		}
	}
}
