using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Drawing.Imaging;

using MineTro.Common;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.IO;
using MineTro.Data;
using MineTro.Data.Graphics;
using MineTro.Search;
using System.Linq;

namespace MineTro.Data
{
	#region NMMapBranch
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, IFilter
	{
		#region Enumerator
		
		public IEnumerable<NMGraphic> AllGraphics(GraphicEnumFlags flags)
		{
			bool includeHidden = (flags & GraphicEnumFlags.IncludeHidden)!=0;
			if (!includeHidden)
				if (IsHidden)
					yield break;
			bool ordered = (flags & GraphicEnumFlags.FrontToBack)!=0;
			bool linkLines = (flags & GraphicEnumFlags.LinkLines)!=0;
			bool boundaries = (flags & GraphicEnumFlags.Boundaries)!=0;

			if (ordered)
			{
				if (linkLines)
				{
					foreach (NMGraphic gr in AllLinkLineGraphics(flags))
						yield return gr;
				}

				foreach (NMGraphic gr in AllBranchGraphics(flags))
					yield return gr;


				if (boundaries)
				{
					foreach (NMGraphic gr in AllBoundaryGraphics(flags))
						yield return gr;
				}
			}
			else
			{
				if (boundaries)
				{
					foreach (NMGraphic gr in AllBoundaryGraphics(flags))
						yield return gr;
				}

				foreach (NMGraphic gr in AllBranchGraphics(flags))
					yield return gr;

				if (linkLines)
				{
					foreach (NMGraphic gr in AllLinkLineGraphics(flags))
						yield return gr;
				}

			}

		}

		public IEnumerable<NMGraphic> AllBranchGraphics(GraphicEnumFlags flags)
		{
			bool includeHidden = (flags & GraphicEnumFlags.IncludeHidden)!=0;
			if (!includeHidden)
				if (IsHidden)
					yield break;
			bool ordered = (flags & GraphicEnumFlags.FrontToBack)!=0;
			bool mainGraphics = (flags & GraphicEnumFlags.MainGraphics)!=0;
			bool adornments = (flags & GraphicEnumFlags.Adornments)!=0;
			bool attachedGraphics = (flags & GraphicEnumFlags.AttachedGraphics)!=0;


			foreach (NMMapBranch br in AllBranches(flags))
			{
				List<NMGraphic> attachedGraph = new List<NMGraphic>();
				if (attachedGraphics)
				{
					if (includeHidden || Map == null || Map.ShowAttachedGraphics)
					{
						attachedGraph.AddRange(br.AttachedGraphics);
                        attachedGraph.Sort(delegate(NMGraphic gr1, NMGraphic gr2)
                                               {
                                                   return gr2.InternalOrdering - gr1.InternalOrdering;
                                               });
					}
				}
				List<NMGraphic> list = new List<NMGraphic>(4 + attachedGraph.Count + br.EnclosedGraphics.Count);
				foreach (NMGraphic gr in attachedGraph)
				{
					if (gr.InternalOrdering >= 0)
						list.Add(gr);
				}

				if (mainGraphics)
				{
					if (br.ConnectionGraphic != null)
						list.Add(br.ConnectionGraphic);
					list.Add(br.MainGraphic);
					if (br.EnclosedImage!=null)
						list.Add(br.EnclosedImage);
				}
				if (adornments)
				{
					for (int i = 0; i < br.EnclosedGraphics.Count; i++)
					{
						if (br.EnclosedGraphics[i].IsOutlineNumber)
						{
							if (includeHidden || br.ShowOutlineNumber)
							{
								list.Add(br.EnclosedGraphics[i].Graphic);
							}
						}
						else
						{
							list.Add(br.EnclosedGraphics[i].Graphic);
						}
					}
				}
				
				if (mainGraphics)
					list.Add(br.EnclosedTextArea);

				foreach (NMGraphic gr in attachedGraph)
				{
					if (gr.InternalOrdering < 0)
						list.Add(gr);
				}

				if (ordered)
					list.Reverse();

				foreach (NMGraphic gr in list)
					yield return gr;
			}
		}
		#endregion

		#region Filter
		public IEnumerable<IFilter> GetQuery(MineTro.Search.FilterOptions options)
		{
            bool excludeHiddenBranchesAndGraphics = (options & FilterOptions.IncludeHiddenBranchesAndGraphics) == 0;
            if (excludeHiddenBranchesAndGraphics && IsHidden)
                yield break;
            
            GraphicEnumFlags graphicFlags = excludeHiddenBranchesAndGraphics
                ? GraphicEnumFlags.AllGraphics & ~GraphicEnumFlags.IncludeHidden
                : GraphicEnumFlags.AllGraphics | GraphicEnumFlags.IncludeHidden;
            List<NMGraphic> graphics = new List<NMGraphic>(this.AllGraphics(graphicFlags));

            foreach (NMGraphic graph in graphics)
                yield return graph;

			foreach (NMAttachedText text in BranchNotes)
				yield return text;
		}
		#endregion
	}
	#endregion
}
