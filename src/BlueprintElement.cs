using Microsoft.DirectX.Direct3D;

namespace RPGView {
	/// <summary>
	/// Pairs a component info index with a placed component index and its obstruction and opacity
	/// values.
	/// </summary>
	public class BlueprintElement {
		// indexx from component info
		public int cind;
		// bcind indexx from bcomponent
		public int bcind;
		public int obst;
		public int opaq;

		public BlueprintElement(int cind, int obstuction, int opaque) {
			this.cind = cind;
			this.obst = obstuction;
			this.opaq = opaque;
		}
	}
}
