/*
 * Gives typed access to four bitmaps stored in the assembly's App.Resources2 resource set.
 * ResourceManager is created on first use and cached in a static field, so every accessor shares
 * one manager. Culture sets the culture passed to each lookup. When it is null, the manager uses
 * the current UI culture. Each bitmap method takes its resource name from the string table and
 * casts the object it gets back to Bitmap.
 */
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Diagnostics;
using System.Resources;

namespace App
{
	[global::System.Runtime.CompilerServices.CompilerGenerated()]
	[global::System.Diagnostics.DebuggerNonUserCode()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0" )]
	public class Resources2
	{
		internal Resources2()
		{

		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Only the first read creates the manager. Later reads return the cached one.
				if ((object.ReferenceEquals(resourceMan, null)))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("App.Resources2", typeof(Resources2).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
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
		
		public static System.Drawing.Bitmap FirstBitmap()
		{
			object obj = ResourceManager.GetObject(Localization.StringTable.DecodedString357(), resourceCulture);
			// A missing resource gives null here, while an object of another type makes the cast
			// throw.
			return ((System.Drawing.Bitmap)(obj));
		}
		
		public static System.Drawing.Bitmap SecondBitmap()
		{
			object obj = ResourceManager.GetObject(Localization.StringTable.DecodedString358(), resourceCulture);
			return ((System.Drawing.Bitmap)(obj));
		}
		
		public static System.Drawing.Bitmap ThirdBitmap()
		{
			object obj = ResourceManager.GetObject(Localization.StringTable.DecodedString359(), resourceCulture);
			return ((System.Drawing.Bitmap)(obj));
		}
		
		public static System.Drawing.Bitmap FourthBitmap()
		{
			object obj = ResourceManager.GetObject(Localization.StringTable.DecodedString360(), resourceCulture);
			return ((System.Drawing.Bitmap)(obj));
		}

        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
	}
}
