#pragma warning disable 1591

namespace DorreLin.Droid {
	
	
	/// <summary>
	///  Resource aggregation class. This is auto-generated class to reference various resources for tooling access, or otherwise untyped situations. Mono runtime should replace those fields with actual values if referenced in code.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}

    /// <summary>
    ///  Class containing all references to resources suchs as icons, layouts and other.
    ///  This class is auto generated at compile time, and updated when a file is added under
    ///  the Resources folder. The auto generation ensures that all resources are given a unique id.
    ///  If you don't have a file in the folder First add it in Visual Studio, then compile 
    ///  and it will be added to the R class.
    /// </summary>
        public partial class Style
        {
            static Style()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
		/// <summary>Styleable class holding metadata relevant for styleable resources</summary>
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		/// <summary>Fields being maintained for resource type 'xml'</summary>
		public partial class Xml {
			
			public const int image_share_filepaths =  2131886080;
			
			public const int standalone_badge =  2131886081;
			
			public const int standalone_badge_gravity_bottom_end =  2131886082;
			
			public const int standalone_badge_gravity_bottom_start =  2131886083;
			
			public const int standalone_badge_gravity_top_start =  2131886084;
			
			public const int standalone_badge_offset =  2131886085;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
