/*
 * Loads an OPML file into a newly created map and returns that map's document, or null if the
 * import fails.
 */
using GNUstep.Foundation;
using MineTro.Data;

namespace MineTro.GUI.ImportExports
{
	public class OpmlReader : NMReader
	{
		public override string OpenFileFilter { get { return "OPML XML Files|*.xml"; } }
		public override NMMapsDoc LoadFile(string filename)
		{
			using (NMOPMLImportExport imex = new NMOPMLImportExport()) {
				((NSObject)imex).Init();
				NMMap map = NMReader.CreateMap();
				if (imex.ImportFileIntoMap(new NSString(filename), map)) return map.Document;
				// On a failed import, the document of the new map is disposed before returning
				// null.
				map.Document.Dispose();
				return null;
			}
		}
	}
}
