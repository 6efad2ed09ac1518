namespace RPGView {
	/// <summary>
	/// One animation entry of a component; type values follow the list below.
	/// </summary>
	public class ComponentInfoAnim {
		
		/* type:
		 * 0 = Rotate around X,
		 * 1 = Rotate around Y,
		 * 2 = Rotate around Z,
		 * 3 = Roll around self -,
		 * 4 = Pass through texture animation=
		*/
		public int type; 
		public int val1;
		public int phase;
		public string file = "";
		
		public ComponentInfoAnim() {
		}
	}	
}
