#pragma warning disable 1591

namespace DorreLin.Droid {
	
	
	/// <summary>
	///  Resource aggregation class. This is auto-generated class to reference various resources for tooling access, or otherwise untyped situations. Mono runtime should replace those fields with actual values if referenced in code.
	/// </summary>
	public partial class Resource {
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
