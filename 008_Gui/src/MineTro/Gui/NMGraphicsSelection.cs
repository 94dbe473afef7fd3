/*
 * Selection of graphics in which picking a graphic selects what its SelectableGraphics yields; a
 * null item adds nothing.
 */
using System.Collections.Generic;
using MineTro.Data;
using MineTro.Utils;
namespace MineTro.GUI
{
	public class NMGraphicsSelection
		: NMSelection<NMGraphic>
	{
		public NMGraphicsSelection(IUndoSource undoSource)
			: base (undoSource)
		{
		}

		protected override IEnumerable<NMGraphic> GetSelectAbleItems(NMGraphic item)
		{
			if (item != null)
			foreach (var obj in item.SelectableGraphics)
				yield return obj;
		}
	}
}
